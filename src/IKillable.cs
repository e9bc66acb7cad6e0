/// <summary>
/// Implemented by whatever can be killed; calling Die kills it.
/// </summary>
public interface IKillable {
	void Die();
}
