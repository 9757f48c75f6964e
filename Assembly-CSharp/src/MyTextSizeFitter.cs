/*
 * Resizes a text box every frame to fit its text. The mask (child 0) takes the text's size, with
 * its width capped at 80% of the parent's width, and this object grows around it with padding.
 */
using UnityEngine;

public class MyTextSizeFitter : MonoBehaviour
{

    private RectTransform ParentTransform;
    private RectTransform MyTransform;
    private RectTransform TextTransform;
    private RectTransform MaskTransform;

    // Use this for initialization
    void Start()
    {
        this.ParentTransform = this.transform.parent.GetComponent<RectTransform>();
        this.MyTransform = this.GetComponent<RectTransform>();
        this.TextTransform = this.transform.GetChild(0).GetChild(0).GetComponent<RectTransform>();
        this.MaskTransform = this.transform.GetChild(0).GetComponent<RectTransform>();
        this.SetMySize();
    }

    // Update is called once per frame
    void Update()
    {
        this.SetMySize();
    }

    public void SetMySize ()
    {
        float currWidth = this.TextTransform.sizeDelta.x;
        float currHeight = this.TextTransform.sizeDelta.y;

        // With a parent 500 wide, text 450 wide is capped at 400.
        if (currWidth > ParentTransform.rect.width*.8f)
        {
            currWidth = ParentTransform.rect.width * .8f;
        }
        this.MaskTransform.sizeDelta = new Vector2(currWidth,currHeight);
        // Mask and text are both pinned 3 units right of this object's position.
        this.MaskTransform.position = this.MyTransform.position + new Vector3(3, 0, 0);
        this.TextTransform.position = this.MyTransform.position + new Vector3(3, 0, 0);
        
        // Adds 20 plus 5% of the width across and 20 in height; the 400 example gives a width of
        // 440.
        this.MyTransform.sizeDelta = new Vector2(currWidth + 20+ currWidth*.05f, currHeight + 20);
    }
}
