/*
 * Holds the current user id and two base URLs in static fields that the whole process shares, and
 * moves them to and from a database record. The write-only properties change only the in-memory
 * fields, so Update must follow to store them. Initialize loads the stored values back.
 */
using System;
using DorriRo.Database.Data;
using DorriRo.Database.Models;
using DorriRo.Http;
using DorriRo.NetworkState;
using DorriRo.Properties;

namespace DorriRo.Login
{
    public class InformationMgr
    {
        static DatabaseOperate databaseOp = DatabaseOperate.GetInstance;

        public static int time;

        public static string UserId
        {
            set
            {
                _userId = value;
            }
        }

        public static string BaseUrl_ReadingProgress
        {
            set
            {
                _baseUrl_ReadingProgress = value;
            }
        }
        public static string BaseUrl_BehaviorStatistics
        {
            set
            {
                _baseUrl_BehaviorStatistics = value;
            }
        }
        private static string _userId;
        private static string _baseUrl_ReadingProgress;
        private static string _baseUrl_BehaviorStatistics;

        /// <summary>
        /// Because this is async void, callers cannot await it, and the fields keep their old
        /// values until the query returns.
        /// </summary>
        public async void Initialize()
        {
            Information information = await databaseOp.SelectInformation();
            // Before the first SetUserId there is no record yet, and nothing to read.
            if (information == null)
            {
                return;
            }
            _userId = information.CurrentUserId;
            _baseUrl_ReadingProgress = information.BaseUrl_ReadingProgress;
            _baseUrl_BehaviorStatistics = information.BaseUrl_BehaviorStatistics;
        }

        public async static void Update()
        {
            // Always targets the record with ID 1 and writes the current field values into it.
            await InformationMgr.databaseOp.UpdateInformation(new Information { ID = 1, UserId = _userId, BaseUrl_ReadingProgress = _baseUrl_ReadingProgress, BaseUrl_BehaviorStatistics = _baseUrl_BehaviorStatistics });    //update the appinformation table
            // Reset only after the awaited update has finished.
            time = 0;
        }

    }
}
