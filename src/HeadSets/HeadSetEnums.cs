namespace HeadSets
{
    /// <summary>
    /// PCから見た通話状態
    /// The call as the PC sees it
    /// </summary>
    public enum HeadSetPhoneStatus
    {
        /// <summary>
        /// OnHook is the zero value, so a new headset starts on hook.
        /// </summary>
        OnHook,
        OffHook,
        Ringing,
        Outgoing,
    }

    /// <summary>
    /// PCから見たミュート状態
    /// The mute as the PC sees it
    /// </summary>
    public enum HeadSetMuteStatus
    {
        Off,
        On,
    }

    /// <summary>
    /// ヘッドセットがホストに渡すイベントの種類
    /// The kinds of event a headset hands to the host
    /// </summary>
    public enum HeadSetExEventKind
    {
        Initialized,
        Completed,
        Error,
        PhoneOutgoing,
        PhoneRinging,
        PhoneAccepted,
        PhoneOffHook,
        PhoneOnHook,
        HSMuteMadeOn,
        HSMuteMadeOff,
        /// <summary>
        /// HSPhoneOnHook and HSMuteToggled report the headset's buttons; they do not change the
        /// statuses the PC keeps.
        /// </summary>
        HSPhoneOnHook,
        HSMuteToggled,
        HeadSetAdded,
        HeadSetOperable,
        HeadSetInoperable,
    }
}
