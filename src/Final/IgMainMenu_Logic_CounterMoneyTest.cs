using System;
using UnityEngine;

/// <summary>
/// Variant that counts upward one unit per roll. Here digit "0" is the leftmost, most significant
/// digit.
/// </summary>
public class IgMainMenu_Logic_CounterMoneyTest : MonoBehaviour
{
    public Alignment alig;
    [Serializable]
    public class pr
    {
        public GameObject prSpriteText;
        public float width;
        public float height;
    };
    [Serializable]
    public enum Alignment
    {
        left,
        right,
        center
    };
    private int digit = 0;
    public pr[] font;
    public int numberFont = 0;
    public GameObject parent;
    private float decelcoef = 768f / Screen.height;
    private int ch = 0;
    private float timeOne = 0f;
    private float standartTime = 3f;

    public void Show(int x)
    {
        parent.transform.localPosition = new Vector3(0, 0, 0);

        CreateDestroyNumber(x);
        SetPosition();
        Display(x);
    }

    public void Show(int begin, int end)
    {
        Show(begin);

        // Only upward ranges animate: a negative ch leaves Update idle.
        ch = end - begin;
        // Seconds per unit step, e.g. 0 to 1000 gives 0.003 s each.
        timeOne = standartTime / ch;
        if (timeOne < 0)
            timeOne = -timeOne;
    }


    // Update is called once per frame
    private void Update()
    {
        if ((ch > 0) && !isAnim())
        {
            Plus(timeOne);
            ch--;
        }
    }

    private bool isAnim()
    {
        IgMainMenu_StandartGUIAnimations[] stgui = parent.GetComponentsInChildren<IgMainMenu_StandartGUIAnimations>();

        for (int i = 0; i < stgui.Length; i++)
            if (stgui[i].isAnimated)
                return true;

        return false;
    }

    private void CreateDestroyNumber(int x)
    {
        int newDigit = GetDigit(x);

        if (newDigit > digit)
        {
            // Objects are created only on odd i, so i / 2 runs 0..n-1, e.g. n = 3 gives names
            // digit+0, +1, +2.
            for (int i = 0; i < 2 * (newDigit - digit); i++)
            {
                if (i % 2 == 1)
                {
                    GameObject goTo = Radical.AddChild(parent, font[numberFont].prSpriteText.transform);
                    goTo.name = (digit + i / 2).ToString();

                    GameObject goChild = Radical.AddChild(goTo, font[numberFont].prSpriteText.transform);
                    goChild.name = "child";
                    // The child stays hidden until a roll activates it.
                    Util.SetActiveSafe(goChild, false);
                }
            }
        }
        else
        {
            SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>(true);

            for (int i = 0; i < sts.Length; i++)
            {
                int index;
                // TryParse skips the "child" and "new" names.
                if (int.TryParse(sts[i].gameObject.name, out index) && index >= newDigit)
                {
                    Destroy(sts[i].gameObject);
                }
            }
        }

        digit = newDigit;
    }

    private int GetDigit(int x)
    {
        int n = 1; // string contains at least 1 character
        while (x > 0)
        {
            x /= 10;
            if (x > 0)
                ++n;
        }

        return n;
    }

    private void SetPosition()
    {
        // With width 10 and 4 digits, the leftmost digit sits at x = 5 (left), -15 (center) or -35
        // (right). Each next digit is one width to the right.
        float x = font[numberFont].width * 0.5f;

        if (alig == Alignment.left)
            x += 0;
        if (alig == Alignment.center)
            x += (float)-font[numberFont].width * digit * 0.5f;
        if (alig == Alignment.right)
            x += (float)-font[numberFont].width * digit;

        SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>();

        for (int i = 0; i < sts.Length; i++)
        {
            for (int j = 0; j < digit; j++)
            {
                if (string.Compare(sts[i].gameObject.name, j.ToString()) == 0)
                {
                    sts[i].gameObject.transform.localPosition = new Vector3(x + j * font[numberFont].width, 0, -1);
                }
           }
        }
        
    }

    private void Display(int x)
    {
        SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>();
        for (int i = 0; i < sts.Length; i++)
        {
            for (int j = 0; j < digit; j++)
            {
                if (string.Compare(sts[i].gameObject.name, j.ToString()) == 0)
                {
                    int multiply = 1;
                    // multiply is 10^(digit-j-1), e.g. 138 with j = 0 gives 100 and shows "1".
                    for (int k = 0; k < digit - j - 1; k++)
                        multiply *= 10;

                    sts[i].Text = ((int) (x / multiply) % 10).ToString();
                }
            }
        }
  
    }
    /// <summary>
    /// Adds one to the shown value by rolling the trailing run of 9s plus the digit before it, e.g.
    /// 1299 rolls digits 1..3 to give 1300.
    /// </summary>
    private void Plus(float time)
    {
        bool[] boool = new bool[digit];
        int numberss = digit - 1;

        SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>();

        for (int i = 0; i < sts.Length; i++)
        {
            for (int j = 0; j < digit; j++)
            {
                if (string.Compare(sts[i].gameObject.name, j.ToString()) == 0)
                {
                    if (string.Compare(sts[i].Text, "9") == 0)
                        boool[j] = true;
                    else
                        boool[j] = false;
                }
            }
        }

        // Index 0 is never tested here; an all-9 value is handled below by adding a leading digit.
        for (int i = digit - 1; i > 0; i--)
        {
            if (boool[i])
                numberss = i - 1;
            else
                break;
        }
 
        for (int i = 0; i < sts.Length; i++)
        {
            if ((string.Compare(sts[i].gameObject.name, numberss.ToString()) >= 0) && (string.Compare(sts[i].gameObject.name, "child") != 0))
                PlusMinusGameObject(time, sts[i].gameObject, true, true);
        }
         
        // 999 rolls to 000, and a new leading "1" makes it 1000.
        if (boool[0] && (numberss == 0))
            AddDigit(time, true);
    }

    /// <summary>
    /// The new object is named "new" so the renaming loop skips it. The old indices shift up by one
    /// and it then takes "0". Old digits slide one width (left), half a width (center) or none
    /// (right).
    /// </summary>
    private void AddDigit(float time, bool isUpToDown)
    {
        GameObject goTo = Radical.AddChild(parent, font[numberFont].prSpriteText.transform);
        goTo.name = "new";
 
        GameObject goChild = Radical.AddChild(goTo, font[numberFont].prSpriteText.transform);
        goChild.name = "child";
        Util.SetActiveSafe(goChild, false);
 
        //Нахождение x координаты появляющегося объекта
        float xxx = -font[numberFont].width * 0.5f;
        if (alig == Alignment.left)
            xxx += 0;
        if (alig == Alignment.center)
                xxx += (float)-font[numberFont].width * digit * 0.5f;
        if (alig == Alignment.right)
                xxx += (float)-font[numberFont].width * digit;

        if (isUpToDown)
            goTo.transform.localPosition = new Vector3(xxx, font[numberFont].height, -1);
        else
            goTo.transform.localPosition = new Vector3(xxx, -font[numberFont].height, -1);

            goTo.GetComponent<SpriteText>().Text = "1";
        goTo.GetComponent<IgMainMenu_StandartGUIAnimations>().AnimationMove(new Vector3(xxx, 0, -1), time);

        float xx = 0;

        if (alig == Alignment.left)
            xx = font[numberFont].width;
        if (alig == Alignment.center)
            xx = font[numberFont].width * 0.5f;
        if (alig == Alignment.right)
            xx = 0;

        SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>();

        for (int i = 0; i < sts.Length; i++)
        {
            if ((string.Compare(sts[i].gameObject.name, "child") != 0) && (string.Compare(sts[i].gameObject.name, "new") != 0))
            {
                sts[i].gameObject.GetComponent<IgMainMenu_StandartGUIAnimations>().AnimationMove(new Vector3(xx + sts[i].gameObject.transform.localPosition.x, 0, 0), time);
                    sts[i].gameObject.name = (int.Parse(sts[i].gameObject.name) + 1).ToString();  
            } 
        }
        goTo.GetComponent<IgMainMenu_StandartGUIAnimations>().AnimationMove(new Vector3(xx + goTo.transform.localPosition.x, 0, 0), time);
        goTo.name = 0.ToString();

        digit++;
    }
 
    /// <summary>
    /// The child keeps the old character at rest, while the digit jumps one height away with the
    /// next character and slides back. The new value thus pushes the old one out.
    /// </summary>
    private void PlusMinusGameObject(float time, GameObject a, bool isPlus, bool isUpToDown)
    {    
        GameObject child = null;
        SpriteText[] sts = a.GetComponentsInChildren<SpriteText>(true);
        for (int i = 0; i < sts.Length; i++)
            if (string.Compare(sts[i].gameObject.name, "child") == 0)
            {
                child = sts[i].gameObject;
                break;
            }
        if (child == null)
            Debug.LogError("Child sprite is not be find");

        Util.SetActiveSafe(child, true);


        float xx = a.transform.localPosition.x;


        if (isUpToDown)
        {
            a.transform.localPosition = new Vector3(xx, font[numberFont].height, -1);
            child.transform.localPosition = new Vector3(0, -font[numberFont].height, -1);
        }
        else
        {
            a.transform.localPosition = new Vector3(xx, -font[numberFont].height, -1);
            child.transform.localPosition = new Vector3(0, font[numberFont].height, -1);
        }
   
        child.GetComponent<SpriteText>().Text = a.GetComponent<SpriteText>().Text;
        a.GetComponent<SpriteText>().Text = NextPreviousString(a.GetComponent<SpriteText>().Text, isPlus);
        IgMainMenu_StandartGUIAnimations mmsg = a.GetComponent<IgMainMenu_StandartGUIAnimations>();
        mmsg.AnimationMove(new Vector3(xx, 0, -1), time);
    }

    /// <summary>
    /// Wraps 9 to 0 going up and 0 to 9 going down; str must parse as an integer.
    /// </summary>
    private string NextPreviousString(string str, bool isPlus)
    {
        int number = int.Parse(str);
        if (isPlus)
        {
            number++;
            if (number == 10)
                number = 0;
        }
        else
        {
            number--;
            if (number < 0)
                number = 9;
        }
        if ((number >= 10) && (number < 0))
            Debug.LogError( "number" );

        return number.ToString();
    }
    

    private void Awake()
    {
        // Only the selected font is scaled here.
        font[numberFont].width *= decelcoef;
        font[numberFont].height *= decelcoef;
        Show(0, 1000);
    }

 
}
