using Sfs2X.Entities.Data;

namespace TaldaRio.Model.Quiz
{
	// One answer of a quiz question: {text, position}.
	public class QuizResponse
	{
		public string Text { get; private set; }
		public int Position { get; private set; }

		public QuizResponse(ISFSObject obj)
		{
			Text = obj.GetUtfString("text");
			Position = obj.GetInt("position");
		}
	}
}
