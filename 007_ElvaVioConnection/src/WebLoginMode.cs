/*
 * Choices a web login provider reports through its WebLoginMode property.
 */
namespace ElvaVio.Connection;

public enum WebLoginMode
{
    WindowMessage,
    RedirectUrl,
    Default,
    BodyOAuth
}
