/*
 * Subscribes to the QuizManager singleton's question and answer events in Init and then starts the
 * quiz; OnDie removes both handlers so the manager stops calling a destroyed popup. Each question
 * rebuilds the answer widgets, and the first answer locks the popup: touches are removed, the
 * result is shown and Close runs two seconds later.
 */
using System.Collections.Generic;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Model.Quiz;

namespace TaldaRio
{
	// A quiz question with an answer button per response (WidgetQuizzAnswer at "AnswerPos0" ...); the answer shows
	// "LabelResult" (right or wrong) and the popup closes after a while.
	public class PopupQuizz : Popup
	{
		public GameObject WidgetQuizzAnswer;

		private readonly List<GameObject> answers = new List<GameObject>();
		private bool answered;

		protected override void OnAwake()
		{
			base.OnAwake();
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
			GetChildLabel("LabelResult").Map(l => l.gameObject.SetActive(false));
		}

		public void Init()
		{
			QuizManager quiz = QuizManager.Instance;
			// Removing each handler before adding it keeps a single subscription when Init is
			// called more than once.
			quiz.OnQuestionReceived -= ShowQuestion;
			quiz.OnQuestionReceived += ShowQuestion;
			quiz.OnAnswerReceived -= ShowAnswer;
			quiz.OnAnswerReceived += ShowAnswer;
			GetChildLabel("LabelQuestion").Map(l => l.text = Locales.Instance.Get("PopupLoading.loading"));
			quiz.StartQuiz();
		}

		protected override void OnDie()
		{
			QuizManager.Instance.OnQuestionReceived -= ShowQuestion;
			QuizManager.Instance.OnAnswerReceived -= ShowAnswer;
			base.OnDie();
		}

		private void ShowQuestion(QuizManager quiz)
		{
			GetChildLabel("LabelQuestion").Map(l => l.text = quiz.Question);
			foreach (GameObject answer in answers)
			{
				Utils.Destroy(answer);
			}
			answers.Clear();
			// Only as many widgets as there are AnswerPos children are made; further responses are
			// dropped.
			for (int i = 0; i < quiz.Responses.Count; i++)
			{
				Transform pos = GetChildTransform("AnswerPos" + i);
				if (pos == null)
				{
					break;
				}
				GameObject answer = InstantiateObject(WidgetQuizzAnswer, pos);
				answer.name = "WidgetQuizzAnswer" + i;
				// The global:: prefix names the top-level WidgetQuizzAnswer type, which the field
				// of the same name hides inside this class.
				answer.GetComponent<global::WidgetQuizzAnswer>().Init(quiz.Responses[i], i);
				answers.Add(answer);
			}
			UpdateSortingOrder();
		}

		private void ShowAnswer(bool correct, int rightPosition)
		{
			// answered is never cleared, so only the first answer event this popup receives is
			// shown.
			if (answered)
			{
				return;
			}
			answered = true;
			foreach (GameObject answer in answers)
			{
				answer.GetComponent<Button>().Map(b => b.OnTouched = null);
			}
			GetChildLabel("LabelResult").Map(l =>
			{
				l.gameObject.SetActive(true);
				l.text = Locales.Instance.Get(correct ? "PopupQuizz.Right" : "PopupQuizz.Wrong");
			});
			// Unity's Invoke calls Close by name after two seconds, giving the player time to read
			// the result.
			Invoke("Close", 2f);
		}
	}
}
