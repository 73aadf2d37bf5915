namespace Torlalia.App.Views;

/// <summary>The three answers the autosave-recovery prompt can give, in dialog order.</summary>
public enum RecoveryChoice
{
    /// <summary>Dismiss — the recovery data stays on disk for a later run to offer again.</summary>
    Later,

    /// <summary>Restore what was recorded.</summary>
    Restore,

    /// <summary>Discard the whole session and open fresh.</summary>
    DiscardAll,
}
