/*
 * File extensions named without their dot, plus unknow for a value that is none of them.
 */
namespace DorriRo.FileIO
{
    public enum FileExtentionType
    {
        cebx,
        cvx,
        cfx,
        epub,
        pdf,
        txt,
        jpg,
        bmp,
        png,
        jpeg,
        json,
        tmp,
        temp,
        unknow
    }
}
