/*
 * Declares a PDF toolkit facade whose members mostly return int. Documents, pages, content
 * streams, fonts and images each have Select or Load members that take or return int ids. Many
 * drawing and query members, such as DrawText, RotatePage or PageCount, take no document or page
 * argument. Image lists are read item by item through a list id, an item index and a property id.
 */
using System;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IPDFLibrary
    {

        /// <summary>
        /// LoadFromFile reads by file name and LoadFromString reads from a byte array. Both take an
        /// optional password.
        /// </summary>
        int LoadFromFile(string FileName, string Password = "");

        int LoadFromString(byte[] Source, string Password = "");

        int SelectedDocument();

        int SelectDocument(int DocumentID);

        int RotatePage(int PageRotation);

        int SaveToFile(string FileName);

        int RemoveDocument(int DocumentID);

        int MergeDocument(int DocumentID);

        int PageCount();

        /// <summary>
        /// The parameter is named pageCount and the method returns an int.
        /// </summary>
        int CapturePage(int pageCount);

        int SetOrigin(int Origin);

        int SelectPage(int PageNumber);

        int NormalizePage(int NormalizeOptions);

        double PageHeight();

        double PageWidth();

        int NewContentStream();

        int SelectContentStream(int contentstreamPos);

        /// <summary>
        /// Takes a CapturedPageID together with left, top, width and height as doubles.
        /// </summary>
        int DrawCapturedPage(int CapturedPageID, double Left, double Top, double Width, double Height);

        /// <summary>
        /// Takes two int positions.
        /// </summary>
        int MoveContentStream(int contentstreamPos, int p);

        int DocumentCount();

        int GetDocumentID(int Index);

        int ContentStreamCount();

        int AddImageFromFile(string FileName, int Options);

        int ImageWidth();

        int AddTrueTypeFont(string fontName, int options);

        int SelectFont(int fontId);

        int SetTextSize(double fontSize);

        int SetTextColor(double r, double g, double b);

        int DrawText(double left, double top, string text);

        int DrawTextBox(double left, double top, double width, double height, string text, int options);

        int SetTextAlign(int option);

        int ImageHeight();

        int ClearImage(int imageId);

        int ImageHorizontalResolution();

        int SetPageDimensions(double NewPageWidth, double NewPageHeight);

        int AddImageFromString(byte[] source, int options);

        int DrawImage(double Left, double Top, double Width, double Height);

        int NewPages(int PageCount);

        int RenderPageToFile(double DPI, int Page, int Options, string FileName);

        /// <summary>
        /// Works on an input file name and password directly, with no document id argument, and
        /// returns text.
        /// </summary>
        string ExtractFilePageText(string InputFileName, string Password, int Page, int Options);

        /// <summary>
        /// Options defaults to 0.
        /// </summary>
        int GetPageImageList(int Options = 0);

        int GetImageListCount(int ImageListID);

        int SaveImageToFile(string FileName);

        int ImageType();

        int SelectImage(int ImageID);

        /// <summary>
        /// Reads an int property by ImageListID, ImageIndex and PropertyID.
        /// GetImageListItemDblProperty is the double-valued counterpart.
        /// </summary>
        int GetImageListItemIntProperty(int ImageListID, int ImageIndex, int PropertyID);

        byte[] GetImageListItemDataToString(int ImageListID, int ImageIndex, int options = 0);

        string GetImageListItemFormatDesc(int ImageListID, int ImageIndex, int options = 0);

        int ReleaseImage(int ImageID);

        int ReleaseImageList(int ImageListID);

        double GetImageListItemDblProperty(int ImageListID, int ImageIndex, int options = 0);

        /// <summary>
        /// The pages to extract are passed as a RangeList string, and both input and output are
        /// file names.
        /// </summary>
        int ExtractFilePagesEx(string InputFileName, string Password, string OutputFileName, string RangeList, int Options);

    }
}
