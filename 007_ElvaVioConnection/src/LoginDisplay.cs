/*
 * Display texts for a login screen: the label and font color are fixed when it is built, while the
 * connection-management title and button texts can be set later.
 */
namespace ElvaVio.Connection;

public class LoginDisplay
{
    public string? ManageConnectionsTitle { get; set; }

    public string FontColor { get; }

    public string LogInLabel { get; }

    public string? NewConnectionButtonText { get; set; }

    public string? CreateNewConnectionButtonText { get; set; }

    public LoginDisplay( string logInLabel, string fontColor )
    {
        FontColor = fontColor;
        LogInLabel = logInLabel;
    }
}
