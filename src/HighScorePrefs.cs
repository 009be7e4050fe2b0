/*
 * Keeps the high-score table in PlayerPrefs as JSON under one key. The array is wrapped in a
 * serializable class because JsonUtility serializes objects rather than bare arrays. Loading falls
 * back to a fixed ten-entry default table when nothing is stored or parsing throws. Merging loads
 * the table, appends the new entry, sorts by descending score, keeps the top MaxNumHighScores and
 * saves.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Linq;

public static class HighScorePrefs
{
    [Serializable]
    public class NameAndScore
    {
        public string name;
        public int score;
    }

    [Serializable]
    class NamesAndScoresWrapper
    {
        public NameAndScore[] entries;
    }

    public const int MaxNumHighScores = 10;
    const string HighScoresKey = "HighScores";

    public static NameAndScore[] LoadHighScoresFromPrefs()
    {
        // Any exception while reading or parsing is swallowed and falls through to the default
        // table, so a corrupt value yields defaults instead of an error.
        try
        {
            var json = PlayerPrefs.GetString(HighScoresKey);
            if (!string.IsNullOrEmpty(json))
            {
                return JsonUtility.FromJson<NamesAndScoresWrapper>(json).entries;
            }
        }
        catch
        {
        }

        // Couldn't load entries from player prefs, so assign some initial entries.
        var toReturn = new List<NameAndScore>();
        // The defaults are already in descending score order, so the last entry is the lowest,
        // which GetLowestScoreFromPrefs relies on.
        toReturn.Add(new NameAndScore() { name = "ACE", score = 30000 });
        toReturn.Add(new NameAndScore() { name = "ZAP", score = 29000 });
        toReturn.Add(new NameAndScore() { name = "ORB", score = 28000 });
        toReturn.Add(new NameAndScore() { name = "ION", score = 25000 });
        toReturn.Add(new NameAndScore() { name = "ZIP", score = 24000 });
        toReturn.Add(new NameAndScore() { name = "FUN", score = 20000 });
        toReturn.Add(new NameAndScore() { name = "LED", score = 19000 });
        toReturn.Add(new NameAndScore() { name = "PEW", score = 15000 });
        toReturn.Add(new NameAndScore() { name = "LOL", score = 10000 });
        toReturn.Add(new NameAndScore() { name = "WTF", score = 9000 });
        return toReturn.ToArray();
    }

    public static int GetLowestScoreFromPrefs()
    {
        var namesAndScores = LoadHighScoresFromPrefs();
        // Takes the last entry as the lowest, matching the descending order that
        // MergeEntryAndSaveToPrefs writes. A null or empty table gives 0.
        return namesAndScores?.LastOrDefault()?.score ?? 0;
    }

    public static void SaveHighScoresToPrefs(NameAndScore[] entries)
    {
        var wrapper = new NamesAndScoresWrapper()
        {
            entries = entries
        };
        var json = JsonUtility.ToJson(wrapper);
        PlayerPrefs.SetString(HighScoresKey, json);
    }

    public static void MergeEntryAndSaveToPrefs(string newName, int newScore)
    {
        var newEntry = new NameAndScore() { name = newName, score = newScore };
        var highScores = LoadHighScoresFromPrefs().ToList();
        highScores.Add(newEntry);

        var newHighScores =
            highScores
                .OrderByDescending(item => item.score)
                .Take(MaxNumHighScores)
                .ToArray();

        SaveHighScoresToPrefs(newHighScores);
    }

    // this is for debugging high scores against situations.
    static void PrintItems(List<NameAndScore> namesAndScores)
    {
        // Logs each entry, then a blank line to separate successive dumps.
        foreach (var entry in namesAndScores)
            Debug.Log(string.Format("name={0}  score={1}", entry.name, entry.score));
        Debug.Log("");
    }

}   // class HighScorePrefs
