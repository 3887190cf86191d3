namespace Evrivik.Devices.SPLInterpreter
{
    /// <summary>Register banks of the SPL interpreter.</summary>
    public enum RegisterType
    {
        W,
        CTC,
        CNT,
        ALR
    }
}
