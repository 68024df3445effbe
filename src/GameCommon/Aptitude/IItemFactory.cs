namespace GameCommon.Aptitude
{
    // Makes items of type I from the server's items, and turns answers of type A to and from the strings kept on disk.
    public interface IItemFactory<I, A>
    {
        I FromResponseItem(AptitudeResponse.Item item);

        // Throws ItemParseException when the string is not an answer.
        A AnswerFromString(string answerString);

        string AnswerToString(A answer);
    }
}
