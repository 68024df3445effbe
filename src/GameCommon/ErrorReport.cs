/*
 * Abstract base type whose only member is a protected parameterless constructor.
 */
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;


namespace GameCommon
{
    public abstract class ErrorReport
    {
	    protected ErrorReport()
	    {
	    }
    }
}
