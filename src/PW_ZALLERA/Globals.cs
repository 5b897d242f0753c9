/*
 * Holds the dialog title strings as compile-time constants. Each _PREFIX value is the leading text
 * of its group's Models and Drawings titles, while the frame title does not begin with the attach
 * prefix.
 */
namespace PW_ZALLERA
{
    class Globals
    {
        public const string DIALOG_TITLE_ATTACH_PREFIX = "Attach Reference";
        public const string DIALOG_TITLE_ATTACH_MODELS = "Attach Reference Models";
        public const string DIALOG_TITLE_ATTACH_DRAWINGS = "Attach Reference Drawings";
        public const string DIALOG_TITLE_ATTACH_FRAME = "Attach Frame";
        public const string DIALOG_TITLE_CLIP_PREFIX = "Clip Attachments";
        public const string DIALOG_TITLE_CLIP_MODELS = "Clip Attachments Models";
        public const string DIALOG_TITLE_CLIP_DRAWINGS = "Clip Attachments Drawings";
    }
}
