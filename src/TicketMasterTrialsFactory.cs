/*
 * Builds the ordered trial list for the ticket game. The list starts with top-only intro trials,
 * then bottom-only ones, then a main section where runs of switch trials, alternating in position,
 * are separated by repeat trials that keep the previous position. TicketMasterTrial holds one
 * trial's position, groups and item indices. Generate validates its inputs, lays out the switch
 * runs, places one repeat trial before each run plus extra repeats at random, and joins the
 * pieces. MakeTrial draws every group and index from the shared random instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCommon;

public class TicketMasterTrial
{
	public enum Position
	{
		TOP,
		BOTTOM
	}
	public enum Group
	{
		A, B
	}
	public Position position;
	public Group imageGroup;
	public Group numberGroup;

	/// <summary>
	/// Indices 0 to 3 into the four-entry image and number arrays.
	/// </summary>
	public int imageType;
	public int numberType;

	public enum Answer
	{
		NO,
		YES
	}

	public override string ToString() {
		return String.Format("Trial[ position:{0}, imageGroup:{1}, numberGroup:{2}, imageType:{3}, numberType:{4}]",
				this.position,
				this.imageGroup,
				this.numberGroup,
				this.imageType,
				this.numberType);
	}
}

public class TicketMasterTrialsFactory
{
	private Random random;

	/// <summary>
	/// Passing a null Random creates a new unseeded one. Passing your own controls the draws in
	/// MakeTrial and the random placement of repeat trials.
	/// </summary>
	public TicketMasterTrialsFactory(Random random=null) {
		if (random == null) {
			random = new Random();
		}
		this.random = random;
	}

	/// <param name="mainSwitchTrialRuns">Number of continuous batches of
	/// switch trials, keyed by run length. Within a run the ticket position
	/// alternates with every trial. So, `{1 => 2, 3 => 4}` will produce 2
	/// runs with a single trial each, as well as 4 runs with 3 trials each.
	/// </param>
	public List<TicketMasterTrial> Generate(
		int numTopIntroTrials, int numBottomIntroTrials,
		int numMainRepeatTrials, IDictionary<int, int> mainSwitchTrialRuns)
	{
		if (numTopIntroTrials < 1) {
			throw new ArgumentOutOfRangeException(
				"numTopIntroTrials", numTopIntroTrials, "Must be >= 1");
		}
		if (numBottomIntroTrials < 1) {
			throw new ArgumentOutOfRangeException(
				"numBottomIntroTrials", numBottomIntroTrials, "Must be >= 1");
		}
		if (mainSwitchTrialRuns == null) {
			throw new ArgumentNullException(
				"mainSwitchTrialRuns");
		}
		if (numMainRepeatTrials < 0) {
			throw new ArgumentOutOfRangeException(
				"numMainRepeatTrials", numMainRepeatTrials, "Must be >= 0");
		}
		// Sums quantities, so this counts runs, not trials: {1 => 2, 3 => 4} gives 6. Each run
		// needs a repeat trial before it, so numMainRepeatTrials must be at least 6 in that case.
		var numMainSwitchTrials = 0;
		foreach (var pair in mainSwitchTrialRuns) {
			if (pair.Key < 1) {
				throw new ArgumentOutOfRangeException(
					"mainSwitchTrialRuns", "Run lengths must be >= 1");
			}
			if (pair.Value < 1) {
				throw new ArgumentOutOfRangeException(
					"mainSwitchTrialRuns", "Run quantities must be >= 1");
			}
			numMainSwitchTrials += pair.Value;
		}
		if (numMainSwitchTrials == 0) {
			throw new ArgumentOutOfRangeException(
				"mainSwitchTrialRuns", "Num main switch trials must be >= 1");
		}
		if (numMainRepeatTrials < numMainSwitchTrials) {
			throw new ArgumentOutOfRangeException(
				"numMainRepeatTrials", numMainRepeatTrials,
				"Must be >= total switch trial runs");
		}

		// Lists each run length once per run, for example [1, 1, 3, 3, 3, 3]. mainRepeatTrials
		// gets one slot before each run plus a trailing slot, 7 in that case.
		var switchTrialRunList = new List<int>();
		foreach (var key in mainSwitchTrialRuns.Keys) {
			foreach (var _ in Enumerable.Range(0, mainSwitchTrialRuns[key])) {
				switchTrialRunList.Add(key);
			}
		}
		List<TicketMasterTrial>[] mainSwitchTrials = new List<TicketMasterTrial>[switchTrialRunList.Count];
		for (int i = 0; i < mainSwitchTrials.Length; ++i) {
			mainSwitchTrials[i] = new List<TicketMasterTrial>();
		}
		List<TicketMasterTrial>[] mainRepeatTrials = new List<TicketMasterTrial>[switchTrialRunList.Count + 1];
		for (int i = 0; i < mainRepeatTrials.Length; ++i) {
			mainRepeatTrials[i] = new List<TicketMasterTrial>();
		}

		RandomUtils.ShuffleList(switchTrialRunList);
		// startAtTop carries across runs, so each run starts opposite to where the previous one
		// ended. For example, runs [1, 3] give TOP, then BOTTOM, TOP, BOTTOM.
		var startAtTop = true;
		for (var stri = 0; stri < mainSwitchTrials.Length; ++stri) {
			int numTrials = switchTrialRunList[0];
			switchTrialRunList.RemoveAt(0);

			for (var i = 0; i < numTrials; ++i) {
				mainSwitchTrials[stri].Add(MakeTrial(startAtTop));
				startAtTop = !startAtTop;
			}
		}

		var numRepeatTrialsLeft = numMainRepeatTrials;
		// First, put a repeat trial before each switch trial run
		for (int i = 0; i < mainRepeatTrials.Length - 1; ++i) {
			// Slot 0 follows the bottom intro block, so its trials are BOTTOM; every other slot
			// copies the last position of the run before it. As a result, each repeat trial
			// matches the trial before it, and each switch trial, including a run's first, differs
			// from it.
			bool atTop = (i == 0) ? false : LastWasTop(mainSwitchTrials[i - 1]);
			mainRepeatTrials[i].Add(MakeTrial(atTop));
			numRepeatTrialsLeft--;
		}
		// Then, randomly add the remaining repeat trials
		while (numRepeatTrialsLeft > 0) {
			// Next(Length) can pick the trailing slot, so extra repeats may also land after the
			// last run.
			var location = this.random.Next(mainRepeatTrials.Length);
			bool atTop = (location == 0) ? false : LastWasTop(mainSwitchTrials[location - 1]);
			mainRepeatTrials[location].Add(MakeTrial(atTop));
			numRepeatTrialsLeft--;
		}

		var trials = new List<TicketMasterTrial>();
		// Put intro trials at start (top ticket intro then bottom ticket intro)
		foreach (var _ in Enumerable.Range(0, numTopIntroTrials)) {
			trials.Add(MakeTrial(true));
		}
		foreach (var _ in Enumerable.Range(0, numBottomIntroTrials)) {
			trials.Add(MakeTrial(false));
		}
		// Then put the switches and repeats that were generated above
		for (int i = 0; i < mainSwitchTrials.Length; ++i) {
			trials.AddRange(mainRepeatTrials[i]);
			trials.AddRange(mainSwitchTrials[i]);
		}
		// Lastly, put the trailing repeat trials at the end
		trials.AddRange(mainRepeatTrials[mainRepeatTrials.Length - 1]);

		return trials;
	}

	private bool LastWasTop(List<TicketMasterTrial> list) {
		// Never called with an empty list, because run lengths are at least 1.
		var lastTrial = list[list.Count - 1];
		return lastTrial.position == TicketMasterTrial.Position.TOP;

	}

	private TicketMasterTrial MakeTrial(bool top)
	{
		// Each group is a 0/1 draw cast to A or B, and each type is a draw from 0 to 3.
		return new TicketMasterTrial() {
			position = top ? TicketMasterTrial.Position.TOP : TicketMasterTrial.Position.BOTTOM,
			imageGroup = (TicketMasterTrial.Group)random.Next(2),
			numberGroup = (TicketMasterTrial.Group)random.Next(2),
			imageType = this.random.Next(4),
			numberType = this.random.Next(4)
		};
	}
}
