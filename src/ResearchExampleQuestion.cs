/*
 * Inspector-editable practice item plus the answer explanations shown afterwards on mobile or
 * desktop.
 */
using System;
using GameCommon.Aptitude;

[Serializable]
public class ResearchExampleQuestion
{
    public VerbalReasoningComprehension item;
    public InstructionController answerMobileInstructions;
    public InstructionController answerDesktopInstructions;
}
