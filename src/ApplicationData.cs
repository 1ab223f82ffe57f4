namespace DOTLCD_DEBUG
{
    /// <summary>
    /// The two lines of the power-on message, as read from or to be written to the radio.
    /// </summary>
    class ApplicationData
    {
        public string pwrOnMsgLine1;
        public string pwrOnMsgLine2;
    }
}
