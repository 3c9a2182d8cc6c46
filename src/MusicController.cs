/*
 * Plays one of three looping themes at a time and can fade them all out. PrepareMusicController
 * must run first: it builds the theme array that PlayTheme and Update walk, sets looping and
 * starts the warm-up theme. Playing a theme stops the others, restores its volume and cancels a
 * fade. FadeAll makes Update lower every theme until each one stops.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
    public AudioSource warmupTheme;
    public AudioSource mainTheme;
    public AudioSource endTheme;
    public float fadeSpeed = 1f;

    private AudioSource[] _themes;
    private bool _fading = false;

    public void PrepareMusicController()
    {
        _themes = new AudioSource[] { warmupTheme, mainTheme, endTheme };
        foreach (AudioSource theme in _themes)
        {
            theme.loop = true;
        }
        PlayWarmupTheme();
    }

    public void PlayWarmupTheme()
    {
        PlayTheme(warmupTheme);
    }

    public void PlayMainTheme()
    {
        PlayTheme(mainTheme);
    }

    public void PlayEndTheme()
    {
        PlayTheme(endTheme);
    }

    public void FadeAll()
    {
        _fading = true;
    }

    void PlayTheme(AudioSource theme)
    {
        _fading = false;
        // The chosen theme is stopped too, so playing the same theme again restarts it from the
        // beginning.
        foreach (AudioSource t in _themes)
        {
            t.Stop();
        }
        theme.volume = 1f;
        theme.Play();
    }

    void Update()
    {
        if (!_fading) return;

        foreach (AudioSource theme in _themes)
        {
            // At fadeSpeed 1, a theme at full volume reaches zero after one second.
            theme.volume = Mathf.MoveTowards(theme.volume, 0f, Time.deltaTime * fadeSpeed);
            if (theme.volume <= 0f)
            {
                theme.Stop();
            }
        }
    }
}
