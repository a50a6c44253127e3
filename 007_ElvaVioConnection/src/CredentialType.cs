/*
 * Two kinds of credential: one tied to a user, one to a token.
 */
namespace ElvaVio.Connection;

public enum CredentialType
{
    User,
    Token
}
