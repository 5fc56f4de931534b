/*
 * A touchable button that holds one letter, shows it in upper case on its child text mesh, and can
 * tint its current sprite to a given color.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class LetterChooserTile : Button
{
    public char Character { get; private set; }

    public void Init(char newCharacter)
    {
        Character = newCharacter;
        // The tile must have a child named LabelCharacter carrying a tk2dTextMesh, or this lookup
        // fails.
        var label = transform.FindChild("LabelCharacter").GetComponent<tk2dTextMesh>();
        label.text = Character.ToString().ToUpper();
    }

    public void SetBackgroundColor(Color color)
    {
        CurrentSprite.Map(cs =>
        {
            var newColor = color;
            cs.color = newColor;
            return newColor;
        });
    }
}
