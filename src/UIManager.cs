/*
 * Button handlers that load the Battle, SinglePlayer or StartMenu scene by name, or quit the
 * application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour
{
    public void Battle()
    {
        SceneManager.LoadScene("Battle");
    }

    public void SinglePlayer()
    {
        SceneManager.LoadScene("SinglePlayer");
    }

    public void EndGame()
    {
        SceneManager.LoadScene("StartMenu");
    }

    public void Quit()
    {
        Application.Quit();
    }
}
