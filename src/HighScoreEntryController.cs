/*
 * Lets the player choose three initials, then stores them with GameController.playerScore in the
 * high-score table and posts both to analytics before deactivating. A coroutine started on each
 * enable drives the whole entry, and an underscore marks the active initial. Vertical input steps
 * through charChoices with wraparound, left on Horizontal returns to the previous initial, and
 * Fire1 confirms the current one once released.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class HighScoreEntryController : MonoBehaviour
{
    public TextMeshProUGUI   initial1;
    public TextMeshProUGUI   initial2;
    public TextMeshProUGUI   initial3;
    public TextMeshProUGUI   underscore1;
    public TextMeshProUGUI   underscore2;
    public TextMeshProUGUI   underscore3;
    public Button            okayButton;

    string   charChoices = "ABCDEFGHIJKLMNOPQRSTUVWXYZ!? ";

    const float TimeBeforeAcceptInput = 0.5f;
    const float TimeToChangeInitial = 0.2f;

    Coroutine    initialEntryCR;

    void Awake()
    {
    }

    void OnEnable()
    {
        initialEntryCR = StartCoroutine(InitialEntryCoroutine());
    } 

    void OnDisable()
    {
        // Stopping here abandons an entry in progress; nothing is saved unless the coroutine
        // reaches its end.
        StopCoroutine(initialEntryCR);
        initialEntryCR = null;
    } 

    IEnumerator InitialEntryCoroutine()
    {
        var textMeshFields = new TextMeshProUGUI[] { initial1, initial2, initial3 };
        var underscoreFields = new TextMeshProUGUI[] { underscore1, underscore2, underscore3 };

        // Turn off initial fields - won't display till player starts entering chars
        foreach (var tmp in textMeshFields)
            tmp.text = "";

        yield return new WaitForSeconds(TimeBeforeAcceptInput);

        for (var initialIndex = 0; initialIndex < 3; initialIndex++)
        {
            var initialField = textMeshFields[initialIndex];
            underscore1.text = underscore2.text = underscore3.text = "";
            underscoreFields[initialIndex].text = "_";

            initialField.text = "";

            var charIndex = 0;
            initialField.text = charChoices[charIndex].ToString();
            // This pause after each character change sets the repeat rate while the stick is held:
            // one step every 0.2 seconds.
            yield return new WaitForSeconds(TimeToChangeInitial);

            for(;;)
            {
                if (Input.GetAxisRaw("Vertical") != 0)
                {
                    if (Input.GetAxisRaw("Vertical") < 0) charIndex--;
                    if (Input.GetAxisRaw("Vertical") > 0) charIndex++;
                    // Wraparound example: charChoices has 29 characters, so stepping down from
                    // index 0 gives -1, which becomes 28 (the space), and stepping up from 28
                    // gives 29, which becomes 0 ('A').
                    charIndex = WrapValue(charIndex, 0, charChoices.Length - 1);
                    initialField.text = charChoices[charIndex].ToString();
                    yield return new WaitForSeconds(TimeToChangeInitial);
                }

                // The guard keeps the first initial from stepping back to -1. From initialIndex 2,
                // subtracting 2 gives 0 and the loop increment makes it 1, so the second initial
                // is edited again while the third is left blank.
                if (Input.GetAxisRaw("Horizontal") < 0 && initialIndex > 0)
                {
                    initialField.text = "";
                    // step back one initial; the loop increment follows the break
                    initialIndex -= 2;
                    break;
                }

                // Yielding before the Fire1 check limits the loop to one pass per frame even when
                // no axis is pressed.
                yield return null;

                if (Input.GetButton("Fire1"))
                {
                    while (Input.GetButton("Fire1")) yield return null;
                    break;
                }
            }
        }

        // Each field is set whenever its index is entered, and only the current one is cleared on
        // going back, so all three hold one character from charChoices here.
        var highscoreName = initial1.text + initial2.text + initial3.text;
        var highscore = GameController.playerScore;
        HighScorePrefs.MergeEntryAndSaveToPrefs(highscoreName, highscore);
        AnalyticsManager.instance.PostScore(highscore, highscoreName);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Wraps by a single step only, which is enough because charIndex changes by one per call. A
    /// value below the range jumps to the maximum, and one above jumps to the minimum.
    /// </summary>
    int WrapValue(int value, int minInclusive, int maxInclusive)
    {
        if (value < minInclusive) return maxInclusive; 
        if (value > maxInclusive) return minInclusive; 
        return value;
    }
}
