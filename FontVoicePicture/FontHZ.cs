/*
 * Wraps one public byte array, which stays null until something assigns it.
 */
namespace FontVoicePicture
{
    public class FontHZ
    {
        public byte[] bufHZ;
    }
}
