/*
 * Runs the quiz mini game through three server extension commands. InitQuiz subscribes the three
 * handlers once and asks for the next quiz info, which lands in NextQuizInfo and tells the current
 * scene. StartQuiz clears the last question and asks for a new one, which fills Question and
 * Responses and raises OnQuestionReceived. SendMiniGameAnswer sends the chosen position; the
 * answer plays a success or failure sound, raises OnAnswerReceived and calls InitQuiz again so the
 * next quiz info is refreshed.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Model.Quiz;

namespace TaldaRio
{
	// The quiz mini game over the game server:
	//   "minigame.quiz"      {} -> {nextFreeQuiz, quiz: {config: {cost, costCurrency}}}   (NextQuizInfo)
	//   "minigame.quizStart" {} -> {question, responses: [{text, position}]}
	//   "minigame.answer"    {position} -> {correct, position (the right one)}
	public class QuizManager : Singleton<QuizManager, SingletonNoFeatures>
	{
		public NextQuizInfo NextQuizInfo { get; private set; }
		public string Question { get; private set; }
		public List<QuizResponse> Responses { get; private set; }

		public event Action<QuizManager> OnQuestionReceived;
		public event Action<bool, int> OnAnswerReceived;

		private bool subscribed;

		private static GameClient Client
		{
			get { return PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance; }
		}

		public void InitQuiz()
		{
			// The flag keeps repeated calls, including the one after every answer, from adding the
			// handlers again; the info request below is still sent each time.
			if (!subscribed)
			{
				subscribed = true;
				Client.SubscribeToServerExtension(this, "minigame.quiz", OnReceivedQuizInfo);
				Client.SubscribeToServerExtension(this, "minigame.quizStart", OnReceivedQuestion);
				Client.SubscribeToServerExtension(this, "minigame.answer", OnReceivedAnswer);
			}
			Client.SendExtensionRequest(GameClient.CreateExtensionRequest("minigame.quiz", SFSObject.NewInstance()));
		}

		public void StartQuiz()
		{
			// Cleared before the request so readers see null rather than the previous question
			// until OnReceivedQuestion fills them.
			Question = null;
			Responses = null;
			Client.SendExtensionRequest(GameClient.CreateExtensionRequest("minigame.quizStart", SFSObject.NewInstance()));
		}

		public void SendMiniGameAnswer(int position)
		{
			SFSObject parameters = SFSObject.NewInstance();
			parameters.PutInt("position", position);
			Client.SendExtensionRequest(GameClient.CreateExtensionRequest("minigame.answer", parameters));
		}

		private void OnReceivedQuizInfo(ISFSObject obj)
		{
			NextQuizInfo = new NextQuizInfo(obj);
			Scene scene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene;
			if (scene != null)
			{
				scene.OnQuizzUpdated();
			}
		}

		private void OnReceivedQuestion(ISFSObject obj)
		{
			Question = obj.GetUtfString("question");
			Responses = new List<QuizResponse>();
			ISFSArray responses = obj.GetSFSArray("responses");
			// A missing responses array leaves an empty list, not null.
			for (int i = 0; responses != null && i < responses.Size(); i++)
			{
				Responses.Add(new QuizResponse(responses.GetSFSObject(i)));
			}
			if (OnQuestionReceived != null)
			{
				OnQuestionReceived(this);
			}
		}

		private void OnReceivedAnswer(ISFSObject obj)
		{
			bool correct = obj.GetBool("correct");
			if (correct)
			{
				CommonSFX.PlayQuizSuccess();
			}
			else
			{
				CommonSFX.PlayQuizFailure();
			}
			if (OnAnswerReceived != null)
			{
				// position is the right answer's position, passed alongside correct so the UI can
				// mark it even after a wrong pick.
				OnAnswerReceived(correct, obj.GetInt("position"));
			}
			InitQuiz();
		}
	}
}
