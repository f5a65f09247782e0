/*
 * Prism event reporting a file upload error, with a bool payload.
 */
using Prism.Events;

namespace ElbeZo_Office_Plugin_Library.Common
{
    public class FileUploadErrorMessage : PubSubEvent<bool> { }
}
