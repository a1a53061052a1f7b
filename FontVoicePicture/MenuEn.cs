/*
 * Wraps one public byte array, which stays null until something assigns it.
 */
namespace FontVoicePicture
{
    public class MenuEn
    {
        public byte[] bufMenuEn;
    }
}
