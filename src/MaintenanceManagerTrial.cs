/// <summary>
/// Holds one trial's symbol and difficulty, both set through the constructor; the nested Result
/// enum lists outcomes, but this class stores no result itself.
/// </summary>
public class MaintenanceManagerTrial
{
    public enum Symbol
    {
        Electrician,
        Engineer,
    }

    public enum Result
    {
        Match,
        Mismatch,
        Early,
        Late,
        Missed
    }

    public enum Difficulty
    {
        Congruent,
        Incongruent,
        Neutral
    }

    public Difficulty difficulty;
    public Symbol symbol;
   
    //This is just a constructor,
    public MaintenanceManagerTrial(Symbol symbol, Difficulty difficulty)
    {
        this.symbol = symbol;
        this.difficulty = difficulty;
    }
} //class 
