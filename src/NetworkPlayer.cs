/// <summary>
/// Holds whether a player is local and its network state, which starts as Connecting.
/// </summary>
public class NetworkPlayer
{
	public bool mbIsLocal;
	public NetworkState mState;

	public NetworkPlayer ()
	{
		mState = NetworkState.Connecting;
	}

	public void SetState( NetworkState newState )
	{
		this.mState = newState;
	}
};
