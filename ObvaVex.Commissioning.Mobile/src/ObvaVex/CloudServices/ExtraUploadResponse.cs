namespace ObvaVex.CloudServices
{
    /// <summary>
    /// Answer of the content manager to an extra upload (<see cref="ContentManagerApi.ExtraUpload"/>)
    /// </summary>
    public class ExtraUploadResponse
    {
        /// <summary>
        /// Path of the stored file; empty when the upload failed
        /// </summary>
        public string Success { get; set; }
    }
}
