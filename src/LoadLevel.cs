/*
 * Loads the scene named by levelName additively on top of the current one, asynchronously when the
 * Pro license check passes and blocking otherwise.
 */
using UnityEngine;
using System.Collections;

public class LoadLevel : MonoBehaviour
{
    public string levelName;

    public void PerformAction()
    {
        StartCoroutine(LoadLevelNow());
    }

    IEnumerator LoadLevelNow()
    {
        if (Application.HasProLicense())
        {
            AsyncOperation ao = Application.LoadLevelAdditiveAsync(levelName);
            // The coroutine yields one frame at a time until the asynchronous load reports
            // completion.
            while (!ao.isDone)
            {
                yield return null;
            }
        }
        else
        {
            Application.LoadLevelAdditive(levelName);
        }
    }
}
