/*
 * Drives the catalogue database in AppHost.Database directly, with no screen. The file test is one
 * ordered sequence: each later step acts on the FileID read after the first insert, so its steps
 * cannot be run apart. Identifiers are unique to these tests, so SelectAllFileInfo is always
 * filtered by identifier.
 */
using DorriRo.Database.Models;
using FileInfo = DorriRo.Database.Models.FileInfo;

namespace DorriRo.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public async Task AFileGetsOneHistoryRowAndADuplicateIdentifierIsRefused()
        {
            var db = AppHost.Database;
            // InsertInformation answers 1 for a new identifier and -11 for one already stored, so
            // the row titled Again is not written.
            Assert.Equal(1, await db.InsertInformation(new FileInfo { IDentifier = "cat-1", Title = "Catalogue", FilePath = "/x/cat-1.cebx" }));
            Assert.Equal(-11, await db.InsertInformation(new FileInfo { IDentifier = "cat-1", Title = "Again" }));

            FileInfo file = await db.SelectFileByIDentifier("cat-1");
            Assert.Equal("Catalogue", (await db.SelectFileByFilePath("/x/cat-1.cebx")).Title);
            Assert.NotNull(await db.SelectFileHistoryInfoItemByFileID(file.FileID));

            // A list is inserted in order: a repeated identifier is skipped, and each row has its history on return.
            await db.InsertAllFileInfo(new[] { new FileInfo { IDentifier = "cat-all" }, new FileInfo { IDentifier = "cat-all" } });
            // Single with the identifier filter proves that only one of the two same-identifier
            // list entries was stored.
            FileInfo listed = Assert.Single(await db.SelectAllFileInfo(), f => f.IDentifier == "cat-all");
            Assert.NotNull(await db.SelectFileHistoryInfoItemByFileID(listed.FileID));

            // The history is one row per file: a new position replaces it.
            await db.InsertNewFileHistoryInfo(file.FileID, DateTime.Now.ToLongTimeString(), 1, 2, 7, 1, 1, 0.5f, ReadingMode.ReflowMode);
            // Page 7 is read back through the same single history row, and the file row itself is
            // still single after the new position is written.
            FileHistoryInfoItem history = await db.SelectFileHistoryInfoItemByFileID(file.FileID);
            Assert.Equal(7, history.PageNumber);
            Assert.Single(await db.SelectAllFileInfo(), f => f.IDentifier == "cat-1");

            // Type 1 is a drawing; the others are notes and marks.
            await db.InsertFileAnnotations(new FileAnnotationsInfo { AnnID = 9001, FileID = file.FileID, Type = 1, Points = "1,2" });
            await db.InsertFileAnnotations(new FileAnnotationsInfo { AnnID = 9002, FileID = file.FileID, Type = 2, Content = "note" });
            // SelectAllFileToDraw returns only the Type 1 row, while
            // SelectAllFileAnnotationsByFileID returns both.
            Assert.Equal("1,2", Assert.Single(await db.SelectAllFileToDraw(file.FileID)).Points);
            Assert.Equal(2, (await db.SelectAllFileAnnotationsByFileID(file.FileID)).Count);

            file.Title = "Renamed";
            await db.UpdateBook(file);
            // SelectFileInfoByKeyword reads the one column named by the keyword and returns it as
            // KeyValue.
            Assert.Equal("Renamed", (await db.SelectFileInfoByKeyword(file.FileID, "Title")).KeyValue);

            await db.DeleteFileByID(file.FileID);
            Assert.Equal(-1, await db.SelectFileIdByIdentifier("cat-1"));
        }

        [Fact]
        public async Task TheUserRowIsInsertedOrReplaced()
        {
            var db = AppHost.Database;
            // Both writes use ID 1, so the second replaces the row and SelectInformation reads
            // second.
            await db.UpdateInformation(new Information { ID = 1, UserId = "first" });
            await db.UpdateInformation(new Information { ID = 1, UserId = "second" });
            Assert.Equal("second", (await db.SelectInformation()).UserId);
        }
    }
}
