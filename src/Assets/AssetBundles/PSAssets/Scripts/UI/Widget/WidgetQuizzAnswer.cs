/*
 * Displays one quiz answer as a button with a letter label and the answer text. A touch sends the
 * response's own Position to QuizManager, not the display slot.
 */
using TaldaRio;
using TaldaRio.Model.Quiz;
using Button = TaldaRio.Button;

public class WidgetQuizzAnswer : Button
{
    public void Init(QuizResponse response, int pos)
    {
        GetChildLabel("LabelTitle").text = GetOptionText(pos);
        GetChildLabel("LabelAnswer").text = response.Text;

        // pos only picks the letter shown; the value sent is response.Position, so the on-screen
        // order can differ from the answer's server position.
        OnTouched = _ => QuizManager.Instance.SendMiniGameAnswer(response.Position);
    }


    /// <summary>
    /// Maps slots 0 to 6 onto "A)" through "G)"; any other value, negative or above 6, also yields
    /// "A)".
    /// </summary>
    private string GetOptionText(int pos)
    {
        switch (pos) {
            case 0:
                return "A)";
            case 1:
                return "B)";
            case 2:
                return "C)";
            case 3:
                return "D)";
            case 4:
                return "E)";
            case 5:
                return "F)"; 
            case 6:
                return "G)";
            default:
                return "A)";
        }  
    }
}
