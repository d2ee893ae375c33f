/*
 * Runs the main menu screen. It fades in from black and cross-fades between the main and controls
 * panels. On Play it shows the controls card for about two seconds before loading the Gameplay
 * scene.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    public Image fade;
    public CanvasGroup controls;
    public CanvasGroup mainMenuGroup;
    public CanvasGroup controlsGroup;

    private bool main = true;
    private AudioSource musicSource;

    private void Awake()
    {
        musicSource = GetComponent<AudioSource>();
        fade.DOFade(0, 0.2f).SetDelay(.5f);
    }

    /// <summary>
    /// main flips at once while the fade runs, so a second call during a tween takes the other
    /// branch.
    /// </summary>
    public void ChangeMenu()
    {
        if (main)
        {
            mainMenuGroup.DOFade(0f, 0.25f).OnComplete(() =>
            {
                mainMenuGroup.gameObject.SetActive(false);
                controlsGroup.gameObject.SetActive(true);
                controlsGroup.DOFade(1f, 0.25f);
            });
        }
        else
        {
            controlsGroup.DOFade(0f, 0.25f).OnComplete(() =>
            {
                mainMenuGroup.gameObject.SetActive(true);
                controlsGroup.gameObject.SetActive(false);
                mainMenuGroup.DOFade(1f, 0.25f);
            });
        }
        main = !main;
    }

    public void Play()
    {
        // The chain runs a 0.3 s fade to black, a 0.25 s controls fade-in, a 2 s hold and a 0.25 s
        // fade-out, then loads. The music and the main panel fade at the same time.
        fade.DOFade(1, 0.3f).OnComplete(() => {
            controls.DOFade(1, 0.25f).OnComplete(() => {
                controls.DOFade(0f, 0.25f).SetDelay(2f).OnComplete(() => {
                    SceneManager.LoadScene("Gameplay");
                });
            });
        });
        musicSource.DOFade(0f, 0.1f);
        mainMenuGroup.DOFade(0, 0.25f);
    }
}
