/*
 * Defines a single navigation trial (its type, its target direction and whether extra flanker rows
 * are shown) and builds trial lists from it. Generate turns per-type percentages into a list
 * balanced by direction and line count, puts a run of single-line intro trials first, shuffles the
 * rest, and tops up with filler congruent trials until the requested count is reached.
 * GeneratePracticeTrials builds a shorter list with congruent or incongruent trials at the front.
 * The constructor's Random only picks the filler trials' direction and line count; all shuffling
 * goes through RandomUtils.ShuffleList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCommon;

//Class to hold the related information about a trial
public class NavigationLevelTrial {
    public enum Direction {
        Left,
        Right,
    };

    public enum TrialTypes {
        Congruent,
        Incongruent,
        Neutral,
        GoNoGo,
    }

    public TrialTypes trial;
    public Direction direction;
    public bool hasMultipleLines;
}

public class NavigationTrialFactory {
    public class InvalidPercentagesException : SystemException {}

    private readonly Random random;

    /// <summary>
    /// A null Random is replaced with a fresh instance.
    /// </summary>
    public NavigationTrialFactory(Random random = null) {
        if(random == null) {
            random = new Random();
        }

        this.random = random;
    }

    public List<NavigationLevelTrial> Generate(
            int numberOfTrials,
            int numIntroSingleLine,
            int numIntroGoTrials,
            IDictionary<NavigationLevelTrial.TrialTypes, int> trialPercentages) {
		List<NavigationLevelTrial> trialList = new List<NavigationLevelTrial>();
        List<NavigationLevelTrial> singleLineTrials = new List<NavigationLevelTrial>();
        List<NavigationLevelTrial> multiLineTrials = new List<NavigationLevelTrial>();

        if(trialPercentages.Sum(t => t.Value) > 100) {
            throw new InvalidPercentagesException();
        }

        foreach (var trialType in trialPercentages) {
            // Truncates: 25% of 80 gives 20, but 12% of 80 gives 9 (from 9.6).
            var trialsNeeded = (int) (trialType.Value * numberOfTrials / 100.0);

            // Each direction gets half of the count, so an odd count loses one: 9 yields 4 left
            // and 4 right. Within a direction, even indices get multiple lines, so 10 per
            // direction gives 5 multi-line and 5 single-line trials.
            foreach(NavigationLevelTrial.Direction direction in Enum.GetValues(typeof(NavigationLevelTrial.Direction))) {
                foreach(int i in Enumerable.Range(0, trialsNeeded / 2)) {
                    bool doMultipleLines = i % 2 == 0;

                    (doMultipleLines ? multiLineTrials : singleLineTrials).Add(new NavigationLevelTrial {
                        trial = trialType.Key,
                        direction = direction,
                        hasMultipleLines = doMultipleLines,
                    });
                }
            }
        }

        List<NavigationLevelTrial> introTrials = new List<NavigationLevelTrial>();
        RandomUtils.ShuffleList(singleLineTrials);

        // Each pass moves the first remaining non-GoNoGo single-line trial into the intro. If none
        // is left, the pass adds nothing and the intro ends up shorter.
        for(int i = 0; i < numIntroGoTrials; ++i) {
            for (int j = 0; j < singleLineTrials.Count; ++j) {
                if(singleLineTrials[j].trial != NavigationLevelTrial.TrialTypes.GoNoGo) {
                    introTrials.Add(singleLineTrials[j]);
                    singleLineTrials.RemoveAt(j);
                    break;
                }
            }
        }

        List<NavigationLevelTrial> repeatingIntroTrials = new List<NavigationLevelTrial>();
        // The next numIntroSingleLine minus numIntroGoTrials single-line trials follow in shuffled
        // order and may include GoNoGo; RemoveRange throws if fewer than that remain. With 5 and
        // 2, three more are taken, so the first five trials are all single-line.
        repeatingIntroTrials.AddRange(singleLineTrials.Take(numIntroSingleLine - numIntroGoTrials));
        singleLineTrials.RemoveRange(0, numIntroSingleLine - numIntroGoTrials);

        var remainingTrials = singleLineTrials.Concat(multiLineTrials).ToList();
        RandomUtils.ShuffleList(remainingTrials);

        trialList = introTrials;
        trialList.AddRange(repeatingIntroTrials);
        trialList.AddRange(remainingTrials);

        // Each type contributes at most its truncated share, and the shares add up to at most
        // 100%, so the list cannot exceed numberOfTrials. Any shortfall from truncation is filled
        // with congruent trials of random direction and line count, appended after the shuffled
        // trials.
        while (trialList.Count < numberOfTrials) {
            trialList.Add(new NavigationLevelTrial {
                trial = NavigationLevelTrial.TrialTypes.Congruent,
                direction = (random.Next(2) == 0) ? NavigationLevelTrial.Direction.Left : NavigationLevelTrial.Direction.Right,
                hasMultipleLines = random.Next(2) == 1,
            });
        }

        UnityEngine.Debug.Assert(trialList.Count == numberOfTrials, "Not enough trials generated");

        return trialList;
    }

    /// Generates the practice trials that the participant does
    /// numOfEachType is how many of each type of trial there are
    /// Congruent and incongruent trials get a random number of lines,
    /// go/no-go and neutral trials always have multiple lines.
    /// numOfEachType of the first set are kept at the front, the rest is shuffled.
    public List<NavigationLevelTrial> GeneratePracticeTrials(int numOfEachType) {
        // Line counts come from shuffled true/false pairs that are refilled every two trials, so
        // each consecutive pair has one single-line and one multi-line trial.
        var randomBools = GetTwoRandomBools();
        var trialList = new List<NavigationLevelTrial>();

        // The first numOfEachType trials are congruent and the rest incongruent. Direction
        // alternates, with even i pointing left.
        for(int i = 0; i < numOfEachType * 2; i++) {
            if(randomBools.Count == 0) {
                randomBools = GetTwoRandomBools();
            }

            var type = i < numOfEachType ? NavigationLevelTrial.TrialTypes.Congruent : NavigationLevelTrial.TrialTypes.Incongruent;
            AddTrialToList(type, i % 2 == 0, randomBools[0], trialList);

            randomBools.RemoveAt(0);
        }

        // We copy this to the front of the list later, but we first want to make
        // sure these are picked before shuffling, or the other trials
        // tend to take their places.
        RandomUtils.ShuffleList(trialList);

        // After the shuffle, the front block is a random mix of congruent and incongruent trials;
        // GoNoGo and neutral trials are added only afterwards, so none can land in it. With
        // numOfEachType 2, the list has 2 front trials followed by 6 shuffled ones.
        var frontTrials = trialList.GetRange(0, numOfEachType);
        trialList.RemoveRange(0, numOfEachType);

        for(int i = 0; i < numOfEachType*2; i++) {
            var type = i < numOfEachType ? NavigationLevelTrial.TrialTypes.GoNoGo : NavigationLevelTrial.TrialTypes.Neutral;
            AddTrialToList(type, i % 2 == 0, true, trialList);
        }

        RandomUtils.ShuffleList(trialList);

        trialList.InsertRange(0, frontTrials);

        return trialList;
    }

    private void AddTrialToList(
        NavigationLevelTrial.TrialTypes trialType,
        bool pointLeft,
        bool multipleLines,
        List<NavigationLevelTrial> trialList
    ) {
        trialList.Add(new NavigationLevelTrial() {
            trial = trialType,
            direction = pointLeft ? NavigationLevelTrial.Direction.Left : NavigationLevelTrial.Direction.Right,
            hasMultipleLines = multipleLines
        });
    }

    private List<bool> GetTwoRandomBools() {
        var bools = new List<bool> { true, false };
        RandomUtils.ShuffleList(bools);
        return bools;
    }
}
