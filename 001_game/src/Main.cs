using library.game;

namespace game
{
	/**
	 * the start: the scene's game object that runs the world every frame
	 */
	public class Main : GameHandler
	{
		private World world;

		private void Start()
		{
			GameHandler.instance = this;
			world = new World();
			world.init();
		}

		private void Update()
		{
			world.tick();
			world.paint();
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				world.setAppAwake(false);
			}
		}
	}
}
