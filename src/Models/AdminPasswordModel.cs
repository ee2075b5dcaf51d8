namespace Welronia.Fpsico.Models
{
    /// <summary>
    /// The Base64 SHA-1 digests of the current password and of the new one typed twice.
    /// </summary>
    public class AdminPasswordModel
    {
        public string Previous { get; set; }
        public string New1 { get; set; }
        public string New2 { get; set; }
    }
}
