/*
 * Touching the button asks the client to mark the player as manually absent.
 */
using TaldaRio;

public class WidgetButtonAway : Button
{
	protected override void OnAwake()
	{
		base.OnAwake();

		OnTouched = (button) => 
        {
			gameClient.RequestManualAbsent(true);
		};
	}
}
