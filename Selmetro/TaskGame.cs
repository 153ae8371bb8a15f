namespace Selmetro
{
	/// <summary>
	/// Loaded with the other tasks by TaskLoading; play itself runs in TaskGame2.
	/// </summary>
	class TaskGame : MySystem.Task
	{
		public static readonly TaskGame Instance = new TaskGame();

		TaskGame()
		{
		}
	}
}
