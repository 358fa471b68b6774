/*
 * Waits for Unity's splash screen to end, then loads sceneToLoad in the background. Activation is
 * held back until ShowTime, one second, has passed since the splash ended.
 */
using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour
{

  public string sceneToLoad;
  float timeAccu;
  float ShowTime = 1f;
  bool canBeClosed;

  // Use this for initialization
  void Start()
  {
    canBeClosed = false;
    StartCoroutine(LoadGame());
  }

  // Update is called once per frame
  void Update()
  {
    if (Application.isShowingSplashScreen)
    {
      return;
    }

    timeAccu += Time.deltaTime;
    if (timeAccu >= ShowTime)
    {
      canBeClosed = true;
    }
  }
  
  IEnumerator LoadGame()
  {
    while (Application.isShowingSplashScreen)
    {
      yield return null;
    }
    AsyncOperation async = Application.LoadLevelAsync(this.sceneToLoad);
    async.allowSceneActivation = false;
    while (!async.isDone || !this.canBeClosed)
    {
      // While activation is off, isDone stays false, so the loop keeps running until canBeClosed
      // lets the scene activate.
      async.allowSceneActivation = this.canBeClosed;
      yield return null;
    }
  }

}
