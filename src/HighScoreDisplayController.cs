/*
 * Shows the saved high-score table as a timed reveal each time the object is enabled. After a
 * one-second pause, it appends one name and score every half second to two parallel text fields.
 * It then hides itself after three idle seconds. HighScorePrefs supplies the table, or a default
 * list when nothing usable is stored.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class HighScoreDisplayController : MonoBehaviour
{
    public TextMeshProUGUI   topNames;
    public TextMeshProUGUI   topScores;
    public Button            okayButton;

    const float TimeBeforeShowScores = 1f;
    const float TimePerLine = 0.5f;
    const float IdleTimeTillClose = 3f;

    Coroutine    showHighScoresCR;

    void Awake()
    {
    }

    void OnEnable()
    {
        showHighScoresCR = StartCoroutine(ShowHighScoresCoroutine());
    } 

    void OnDisable()
    {
        if (showHighScoresCR != null)
        {
            StopCoroutine(showHighScoresCR);
            showHighScoresCR = null;
        }
        // Deactivating here also hides the panel when only this component was disabled. Because
        // the coroutine is stopped first, the next enable restarts the reveal from empty fields.
        gameObject.SetActive(false);
    } 

    IEnumerator ShowHighScoresCoroutine()
    {
        topNames.text = "";
        topScores.text = "";
        var namesAndScores = HighScorePrefs.LoadHighScoresFromPrefs();

        yield return new WaitForSeconds(TimeBeforeShowScores);
        foreach (var entry in namesAndScores)
        {
            yield return new WaitForSeconds(TimePerLine);
            topNames.text += entry.name + "\n";
            topScores.text += string.Format("{0}\n", entry.score);
        }

        yield return new WaitForSeconds(IdleTimeTillClose);
        gameObject.SetActive(false);
    }
}
