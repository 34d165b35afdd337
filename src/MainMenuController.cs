/*
 * Menu button handlers: one loads the gameplay scene by name, the other quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
    public void StartGame()
    {
        SceneManager.LoadScene("SampleScene"); // 加载指定的游戏场景
    }

    public void QuitGame()
    {
        Application.Quit(); // 退出游戏
    }
}
