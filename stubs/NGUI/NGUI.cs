// Stand-in for the NGUI plug-in (not served by any registry): the widgets, tables and helpers the
// screens call, keeping the state they set (text, values, sizes, anchors) without drawing anything.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();

    public void ResetAnchors()
    {
    }

    /// <summary>Stretches the widget to a target widget's size, offset by the absolute values.</summary>
    public void UpdateAnchors()
    {
        UIWidget self = this as UIWidget;
        if (self == null) return;
        UIWidget horizontal = leftAnchor.target != null ? leftAnchor.target.GetComponent<UIWidget>() : null;
        if (horizontal != null && rightAnchor.target == leftAnchor.target) self.width = horizontal.width - leftAnchor.absolute + rightAnchor.absolute;
        UIWidget vertical = bottomAnchor.target != null ? bottomAnchor.target.GetComponent<UIWidget>() : null;
        if (vertical != null && topAnchor.target == bottomAnchor.target) self.height = vertical.height - bottomAnchor.absolute + topAnchor.absolute;
    }
}

public class UIWidget : UIRect
{
    public float alpha = 1f;
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;

    /// <summary>The drawn rectangle (left, bottom, right, top) around the widget's centre.</summary>
    public Vector4 drawingDimensions
    {
        get { return new Vector4(-width / 2f, -height / 2f, width / 2f, height / 2f); }
    }

    public void Invalidate(bool includeChildren)
    {
    }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
}

public class UISprite : UIWidget
{
    public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Material material;
    public Rect uvRect = new Rect(0, 0, 1, 1);
}

public class UIInput : MonoBehaviour
{
    public string value = string.Empty;
}

public class UIButton : MonoBehaviour
{
}

/// <summary>Lays its active children out in a column, in child order.</summary>
public class UITable : MonoBehaviour
{
    public bool repositionNow;

    public void Reposition()
    {
        repositionNow = false;
        float y = 0f;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            child.localPosition = new Vector3(child.localPosition.x, y, child.localPosition.z);
            UIWidget widget = child.GetComponent<UIWidget>();
            y -= widget != null ? widget.height : 0;
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public void UpdateScrollbars(bool recalculateBounds)
    {
    }

    public void ResetPosition()
    {
    }

    public void OnScrollBar()
    {
    }
}

public static class NGUITools
{
    /// <summary>Instantiates the prefab under parent, at the parent's origin.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject child = (GameObject)Object.Instantiate(prefab);
        if (parent != null)
        {
            child.transform.parent = parent.transform;
            child.transform.localPosition = Vector3.zero;
            child.transform.localScale = Vector3.one;
        }
        return child;
    }

    public static void Destroy(Object obj)
    {
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }
}

public class EventDelegate
{
    public delegate void Callback();
}
