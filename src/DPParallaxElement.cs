/*
 * Scrolls a tiled background relative to its parent's position. LateUpdate moves this object by
 * the parent's offset times a speed on each axis, wrapping the horizontal result into one sprite
 * width. SpawnChildren builds the tiles as child SpriteRenderers: a centre copy, one neighbour a
 * width to each side and, with UseDoubleSize, one more two widths out, so the gap left when the
 * wrapped x jumps back stays covered. The object needs a parent. Tiles only pick up new sprite or
 * sorting settings when SpawnChildren runs again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DPParallaxElement : MonoBehaviour
{
    [SerializeField]
    private int SpriteWidth = 320;
    [SerializeField]
    private int SpriteHeight = 180;
    [SerializeField]
    private Sprite Image;
    [SerializeField]
    private bool UseDoubleSize;
    [SortingLayer]
    public string sortingLayer = "Default";
    [SerializeField]
    private int sortingOrder;

    [SerializeField]
    private float scrollSpeedX = 1f;
    [SerializeField]
    private float scrollSpeedY = 1f;

    [SerializeField]
    private Vector2 OffsetPosition = Vector2.zero;

    /// <summary>
    /// Start and SpawnChildren both reset this to zero, so LateUpdate's position is the computed
    /// offset alone.
    /// </summary>
    Vector3 startPosition;
    Transform[] childBackgrounds = null;

    void Start()
    {
        startPosition = Vector3.zero;
    }

    [EditorButton]
    void SpawnChildren()
    {
        // Removes previously spawned tiles first, so repeated calls don't stack duplicates.
        DPMonoBehaviohExtensions.DestroyChildrenImmediate(transform);

        startPosition = Vector3.zero;

        // There are always five slots, and slots 3 and 4 stay null unless UseDoubleSize is set.
        childBackgrounds = new Transform[5];

        GameObject center = new GameObject("Center");
        center.transform.SetParent(gameObject.transform);
        center.layer = gameObject.layer;
        SpriteRenderer sr0 = center.AddComponent<SpriteRenderer>();
        sr0.sprite = Image;
        sr0.sortingLayerName = sortingLayer;
        sr0.sortingOrder = sortingOrder;
        center.transform.localPosition = Vector3.zero;
        childBackgrounds[0] = center.transform;

        GameObject left = new GameObject("Left");
        left.transform.SetParent(gameObject.transform);
        left.layer = gameObject.layer;
        SpriteRenderer sr1 = left.AddComponent<SpriteRenderer>();
        sr1.sprite = Image;
        sr1.sortingLayerName = sortingLayer;
        sr1.sortingOrder = sortingOrder;
        left.transform.localPosition = Vector3.left * (float)SpriteWidth;
        childBackgrounds[1] = left.transform;

        GameObject right = new GameObject("Right");
        right.transform.SetParent(gameObject.transform);
        right.layer = gameObject.layer;
        SpriteRenderer sr2 = right.AddComponent<SpriteRenderer>();
        sr2.sprite = Image;
        sr2.sortingLayerName = sortingLayer;
        sr2.sortingOrder = sortingOrder;
        right.transform.localPosition = Vector3.right * (float)SpriteWidth;
        childBackgrounds[2] = right.transform;

        if (UseDoubleSize)
        {
            GameObject left2 = new GameObject("Left2");
            left2.transform.SetParent(gameObject.transform);
            left2.layer = gameObject.layer;
            SpriteRenderer sr3 = left2.AddComponent<SpriteRenderer>();
            sr3.sprite = Image;
            sr3.sortingLayerName = sortingLayer;
            sr3.sortingOrder = sortingOrder;
            left2.transform.localPosition = Vector3.left * (float)SpriteWidth * 2;
            childBackgrounds[3] = left2.transform;

            GameObject right2 = new GameObject("Right2");
            right2.transform.SetParent(gameObject.transform);
            right2.layer = gameObject.layer;
            SpriteRenderer sr4 = right2.AddComponent<SpriteRenderer>();
            sr4.sprite = Image;
            sr4.sortingLayerName = sortingLayer;
            sr4.sortingOrder = sortingOrder;
            right2.transform.localPosition = Vector3.right * (float)SpriteWidth * 2;
            childBackgrounds[4] = right2.transform;
        }
    }

    /// <summary>
    /// Runs in edit mode too, so the scrolling also shows in the editor.
    /// </summary>
    void LateUpdate()
    {
        float ofsx = transform.parent.transform.position.x - OffsetPosition.x;
        float ofsy = transform.parent.transform.position.y - OffsetPosition.y;
        // Mathf.Repeat keeps x in [0, SpriteWidth), so the layer loops instead of drifting away.
        // With scrollSpeedX 0.5 and a parent at x 700, -350 wraps to 290.
        float xPos = Mathf.Repeat(-scrollSpeedX * ofsx, SpriteWidth);
        // Vertical movement is not wrapped and grows linearly with the parent's height.
        float yPos = -scrollSpeedY * ofsy;
        transform.localPosition = startPosition + new Vector3(xPos, yPos, 0);
    }

}
