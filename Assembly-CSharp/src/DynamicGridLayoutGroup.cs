/*
 * Sizes the cells of the GridLayoutGroup on this object once, in Start, so that Columns by Rows
 * cells and the spacing between them fill this object's own rect.
 */
using UnityEngine;
using UnityEngine.UI;

class DynamicGridLayoutGroup : MonoBehaviour
{
    RectTransform Parent;
    RectTransform Content;
    GridLayoutGroup Grid;

    public bool KeepSquare = true;
    
    public int Columns = 1;
    public int Rows = 1;

    // Start is called before the first frame update
    public void Start()
    {
        Content = gameObject.GetComponent<RectTransform>();
        Grid = gameObject.GetComponent<GridLayoutGroup>();

        Parent = gameObject.GetComponent<RectTransform>();
        // Spacing lies only between cells, hence Columns - 1 gaps: a 300-wide rect with 3 columns
        // and spacing 10 gives (300 - 20) / 3 = 93.3 per cell.
        float Width = (Parent.rect.width - Grid.spacing.x * (Columns - 1)) / Columns;
        float Height = (Parent.rect.height - Grid.spacing.y * (Rows - 1)) / Rows;

        if (KeepSquare)
        {
            Grid.cellSize = new Vector2(Mathf.Min(Width, Height),
                                        Mathf.Min(Width, Height));
        }
        else
        {
            Grid.cellSize = new Vector2(Width,
                                        Height);
        }        
    }

    // Update is called once per frame
    public void Update()
    {
        
    }
}
