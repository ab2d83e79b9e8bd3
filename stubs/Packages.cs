// Plain stand-ins for the engine's text and UI packages and for the online leaderboard asset with
// its server: they hold the state that the scripts set, for the host to read. Nothing is drawn.
using System.Collections.Generic;

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }
}

namespace Dan.Main { }

namespace Dan.Demo
{
    /// <summary>The leaderboard kept in memory in place of the server, lowest score first.</summary>
    public class LeaderboardShowcase : UnityEngine.MonoBehaviour
    {
        public static readonly List<int> board = new List<int>();

        public void SetPlayerScore(int score)
        {
            board.Add(score);
            board.Sort();
        }
    }
}
