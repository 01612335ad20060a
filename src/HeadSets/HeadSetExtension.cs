namespace HeadSets
{
    public static class HeadSetExtension
    {
        /// <summary>
        /// PCが回線を保持しているか
        /// Whether the PC holds the line
        /// </summary>
        public static bool IsOffHook(this HeadSetPhoneStatus status) => status == HeadSetPhoneStatus.OffHook || status == HeadSetPhoneStatus.Outgoing;
    }
}
