using System.Collections.Generic;
using TaldaRio;
using UnityEngine;

///<summary>
/// Class that handles the screen with tiles made out of letters to be chosen.
///</summary>
public class LetterChooser : Node
{
    /// <summary>
    /// The chooser mode
    /// </summary>
    public enum Mode
    {
        Vowels,
        Consonants,
        Combined,
    }

    /// <summary>
    /// The general choosed letter
    /// </summary>
    /// <param name="tile">Tile choosed</param>
    public delegate void LetterChoosed(LetterChooserTile tile);

    // Callbacks

    /// <summary>
    /// Called when a letter is choosed
    /// </summary>
    public LetterChoosed OnChoosedLetter;

    // Publics

    /// <summary>
    /// Initial color of the tiles
    /// </summary>
    public Color NormalColor = new Color32(255, 255, 255, 255);

    /// <summary>
    /// Color of the tiles when highlighted
    /// </summary>
    public Color HighlightedColor = new Color32(144, 195, 212, 255);

    /// <summary>
    /// A random tile container, to be instanced
    /// </summary>
    public GameObject LetterChooserTileExample;

    // Privates

    /// <summary>
    /// The current mode
    /// </summary>
    Mode _mode = Mode.Vowels;

    /// <summary>
    /// Contains every instanced tile in the current screen
    /// </summary>
    readonly Dictionary<char, GameObject> tiles = new Dictionary<char, GameObject>();

    /// <summary>
    /// The current mode
    /// </summary>
    public Mode ChooserMode
    {
        get { return _mode; }
        set
        {
            _mode = value;
            UpdatedMode();
        }
    }

    // Letters

    /// <summary>
    /// Vowel letters
    /// </summary>
    char[] vowels;

    /// <summary>
    /// Consonant letters
    /// </summary>
    char[] consonants;

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    /// <summary>
    /// Initialize the letters available for the screen with that mode
    /// </summary>
    /// <param name="newVowels"></param>
    /// <param name="newConsonants"></param>
    public void InitLetters(char[] newVowels, char[] newConsonants)
    {
        vowels = newVowels;
        consonants = newConsonants;

        var allCharacters = new List<char>(newVowels.Length + newConsonants.Length);
        allCharacters.AddRange(vowels);
        allCharacters.AddRange(consonants);
        allCharacters.Sort(); //Arrange them alphabetically

        var charsArray = allCharacters.ToArray();
        UpdatedLetters(charsArray);
     
    }

    private void UpdatedLetters(char[] abecedary)
    {
        //Generates tiles from abecedary
        for (int i = 0; i < abecedary.Length; i++)
        {
            var character = abecedary[i];
            var charAlreadyExist = tiles.ContainsKey(character);
            if (charAlreadyExist)
            {
                continue;
            }

            tiles.Add(character, NewTile(character));
        }
        var grid = GetComponent<GridLayout>();
        grid.Layout();
    }

    /// <summary>
    /// Changes the current mode of the screen
    /// </summary>
    private void UpdatedMode()
    {
        switch (ChooserMode)
        {
            case Mode.Consonants:
            {
                EnableConsonants(true);
                EnableVowels(false);
                break;
            }
            case Mode.Vowels:
            {
                EnableConsonants(false);
                EnableVowels(true);
                break;
            }
            case Mode.Combined:
            {
                EnableConsonants(true);
                EnableVowels(true);
                break;
            }
        }
        var grid = GetComponent<GridLayout>();
        grid.Layout();
    }

    /// <summary>
    /// Enable or disable consonant tiles
    /// </summary>
    /// <param name="enable">Enable?</param>
    private void EnableConsonants(bool enable)
    {
        if (consonants == null)
        {
            return;
        }
        for (int i = 0; i < consonants.Length; i++)
        {
            var character = consonants[i];
            tiles[character].gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Enable or disable vowel tiles
    /// </summary>
    /// <param name="enable">Enable?</param>
    private void EnableVowels(bool enable)
    {
        if (vowels == null)
        {
            return;
        }
        for (int i = 0; i < vowels.Length; i++)
        {
            var character = vowels[i];
            tiles[character].gameObject.SetActive(enable);
        }
    }

    private GameObject NewTile(char character)
    {
        var newTile = (GameObject) Instantiate(LetterChooserTileExample); 
        newTile.transform.parent = transform;

        newTile.transform.localPosition = Vector2.zero;
        newTile.transform.localScale = Vector2.one;
        newTile.name = "Tile." + character.ToString().ToUpper();

        var tileComponent = newTile.GetComponent<LetterChooserTile>();
        tileComponent.Init(character);

        tileComponent.OnTouched = (_) =>
        {
            if (OnChoosedLetter != null)
            {
                OnChoosedLetter(tileComponent);
            }
        };

        return newTile;
    }

    /// <summary>
    /// Set tiles to highlighted color
    /// </summary>
    /// <param name="chars">List of chars representing which tiles to highlight</param>
    public void HighlightTiles(List<string> chars)
    {
        foreach (var tile in tiles)
        {
            var tileComponentNullable = tile.Value.GetComponent<LetterChooserTile>();
            if (tileComponentNullable)
            {
                tileComponentNullable.SetBackgroundColor(!chars.Contains(tile.Key.ToString()) ? NormalColor : HighlightedColor);
            }
        }
    }
}
