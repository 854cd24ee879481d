/// <summary>
/// A minion's battery: charges over time and pays for the blocks its brain builds.
/// </summary>
public class MinionPowerScript
{
	public float mrMaxPower = 100.0f;
	public float mrCurrentPower = 100.0f;

	/// <summary>
	/// Power regained per second.
	/// </summary>
	public float mrChargeRate = 1.0f;

	public void Update(float lrTimeStep)
	{
		mrCurrentPower += mrChargeRate * lrTimeStep;

		if (mrCurrentPower > mrMaxPower)
		{
			mrCurrentPower = mrMaxPower;
		}
	}

	/// <summary>
	/// Takes the amount and returns true, or takes nothing and returns false when short.
	/// </summary>
	public bool UsePower(float lrAmount)
	{
		if (mrCurrentPower < lrAmount)
		{
			return false;
		}

		mrCurrentPower -= lrAmount;
		return true;
	}
}
