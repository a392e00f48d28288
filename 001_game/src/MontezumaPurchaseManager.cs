namespace game
{
	/**
	 * the game's purchases
	 */
	public class MontezumaPurchaseManager : PurchaseManager
	{
	}
}
