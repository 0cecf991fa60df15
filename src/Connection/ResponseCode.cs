/*
 * Numeric FTP reply codes, sent as the first part of each reply line. The first digit gives the
 * kind of reply, and the underlying type holds the plain number that is sent.
 */
namespace DearFTP.Connection
{
    public enum ResponseCode : uint
    {
        /// <summary>
        /// Codes in the 1xx range are preliminary: the action has started, and another reply
        /// follows.
        /// </summary>
        RestartMarkerReplay = 110,
        ServiceReadyIn = 120,
        DataConnectionAlreadyOpen = 125,
        FileStatusOK = 150,
        /// <summary>
        /// Codes in the 2xx range mean the command completed.
        /// </summary>
        OK = 200,
        CommandNotImplemented = 202,
        SystemStatusOrHelpReply = 211,
        DirectoryStatus = 212,
        FileStatus = 213,
        HelpMessage = 214,
        NameSystemType = 215,
        ServiceReady = 220,
        ServiceClosingConnection = 221,
        DataConnectionOpenNoTransfer = 225,
        CloseDataConnection = 226,
        PassiveMode = 227,
        LongPassiveMode = 228,
        ExtendedPassiveMode = 229,
        LoggedIn = 230,
        LoggedOut = 231,
        LogoutCommandOnEnd = 232,
        AcceptAuthenticationMechanism = 234,
        FileActionOK = 250,
        PathNameCreated = 257,
        /// <summary>
        /// Codes in the 3xx range mean the server waits for more input, such as a password after
        /// USER.
        /// </summary>
        NeedPassword = 331,
        NeedAccount = 332,
        PendingFurtherInformation = 350,
        /// <summary>
        /// Codes in the 4xx range are failures that may pass if the command is tried again.
        /// </summary>
        ServiceNotAvailable = 421,
        DataConnectionOpenError = 425,
        ConnectionClosed = 426,
        /// <summary>
        /// UserCommand sends this code both for an unknown user name and for a wrong password.
        /// </summary>
        InvalidCreditentials = 430,
        HostUnavailable = 434,
        FileActionNotTaken = 450,
        ActionAborted = 451,
        InsufficientStorage = 452,
        /// <summary>
        /// Codes in the 5xx range are failures that will repeat if nothing changes.
        /// </summary>
        ArgumentsError = 501,
        NotImplemented = 502,
        BadSequence = 503,
        ArgumentNotImplemented = 504,
        NotLoggedIn = 530,
        NeedAccountToStore = 532,
        FileUnavailable = 550,
        PageTypeUnknown = 551,
        ExceededStorageAllocation = 552,
        FileNameNotAllowed = 553,
        /// <summary>
        /// Codes in the 6xx range wrap replies sent under integrity or confidentiality protection.
        /// </summary>
        IntegrityProtectedReply = 631,
        ConfidentialityAndIntegrityProtectedReply = 632,
        ConfidentialityProtectedReply = 633
    }
}
