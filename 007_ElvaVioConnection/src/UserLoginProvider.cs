/*
 * Plain user login: it starts able to log in, makes user credentials, and shares one display with
 * an empty label and color across all instances.
 */
namespace ElvaVio.Connection;

public class UserLoginProvider : LoginProvider
{
    private static readonly LoginDisplay loginDisplay = new LoginDisplay( string.Empty, string.Empty );

    public UserLoginProvider()
    {
        CredentialFactory = new UserCredentialFactory();

        CanLogIn = true;
    }

    public override string Id => "userLogin";

    public override LoginDisplay LoginDisplay => loginDisplay;
}
