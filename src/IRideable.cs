/// <summary>
/// Something the player can mount; the player keeps the one it rides in its rideable field.
/// </summary>
public interface IRideable {
}
