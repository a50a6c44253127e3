/*
 * Credential contract: parse from and persist to a string, emit JSON, validate itself, compare
 * users and update connection info.
 */
namespace ElvaVio.Connection;

public interface ICredential
{
    string UserIdentifier { get; }

    void FromString( string credential );

    string ToPersistentString();

    string ToJson();

    bool IsValid();

    bool UserEquals( ICredential credential );

    void UpdateConnectionInfo( ConnectionInfo info );
}
