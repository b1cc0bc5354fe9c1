using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The image a destroyed block leaves behind. It falls from the block's tile until it is below the
/// board, then deactivates so Match3.DestroyBlock can reuse it.
/// </summary>
public class Block_Destroyed : MonoBehaviour
{
    public bool falling = false;
    private float CurrentSpeed = 0.0f;
    private Image img;
    private RectTransform BlockDisplayedPosition;

    public void Initialize(Sprite sprite, Point p)
    {
        img = GetComponent<Image>();
        BlockDisplayedPosition = GetComponent<RectTransform>();
        img.sprite = sprite;
        BlockDisplayedPosition.anchoredPosition = Match3.getPositionFromPoint(p);
        CurrentSpeed = GameRules.Block_FallingSpeed_Start;
        falling = true;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (!falling) return;

        // Speed builds up by Gravity per second, as a falling block's does.
        CurrentSpeed += Time.deltaTime * GameRules.Gravity;
        BlockDisplayedPosition.anchoredPosition = BlockDisplayedPosition.anchoredPosition - new Vector2(0, Time.deltaTime * CurrentSpeed);

        // The row under the last one is entirely below the board.
        if (BlockDisplayedPosition.anchoredPosition.y < Match3.getPositionFromPoint(new Point(0, Match3.m3w.height)).y)
        {
            falling = false;
            gameObject.SetActive(false);
        }
    }
}
