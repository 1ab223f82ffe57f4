/*
 * Enumerations for the transfer direction, two sub-audio kinds, and the ordered handshake, read
 * and write steps WriFreq walks through.
 */
namespace DOTLCD_DEBUG
{
    enum OPERATION_TYPE
    {
        READ = 0,
        WRITE,
    };

    enum SUBAUDIO_TYPE
    {
        CTCSS = 0,
        CDCSS,
    };

    public enum STATE
    {
        HandShakeStep1 = 0,
        HandShakeStep2,
        HandShakeStep3,
        HandShakeStep4,
        //Read
        ReadStep1,
        ReadStep2,
        ReadStep3,
        //Write
        WriteStep1,
        WriteStep2,

    }
}
