namespace PelvizaBaseControls.MessageBox;

/// <summary>
/// The buttons of a <see cref="MessageBoxWindow"/>.
/// </summary>
public enum TypeButtonsMessageBox
{
    Ok,
    OkCancel,
    YesNo,
    Close
}
