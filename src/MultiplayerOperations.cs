/// <summary>
/// Operation codes of the multiplayer messages: the first byte of each message.
/// </summary>
public enum MultiplayerOperations
{
    MoveToText
}
