using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Quiz
{
	// When the next free quiz comes and what a quiz costs before: {nextFreeQuiz (ms), quiz: {config: {cost, costCurrency}}}.
	public class NextQuizInfo
	{
		public class QuizConfig
		{
			public long Cost;
			public string CostCurrency;
		}

		public class QuizInfo
		{
			public QuizConfig Config = new QuizConfig();
		}

		public long NextFreeQuiz { get; private set; }
		public QuizInfo Quiz { get; private set; }

		public NextQuizInfo(ISFSObject obj)
		{
			NextFreeQuiz = obj.GetLong("nextFreeQuiz");
			Quiz = new QuizInfo();
			ISFSObject config = obj.ContainsKey("quiz") ? obj.GetSFSObject("quiz").GetSFSObject("config") : null;
			if (config != null)
			{
				Quiz.Config.Cost = config.GetLong("cost");
				Quiz.Config.CostCurrency = config.GetUtfString("costCurrency");
			}
		}
	}
}
