namespace ElvaVio.Connection;

/// <summary>
/// What a sign-in hands back for a <see cref="CredentialFactory"/> to build a credential from;
/// each factory checks for the source type it understands.
/// </summary>
public interface ICredentialSource
{
}
