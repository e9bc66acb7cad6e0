/// <summary>
/// Which way something faces. The values are the x sign, so (int)Facing scales speeds and sprites
/// and (Facings)(-(int)Facing) turns around.
/// </summary>
public enum Facings {
	Left = -1,
	Right = 1
}
