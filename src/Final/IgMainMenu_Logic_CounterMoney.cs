using System;
using UnityEngine;


public class IgMainMenu_Logic_CounterMoney : MonoBehaviour
{
    private const float standartTime = 3f;
    private const int standartStep = 30;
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
    private int numberFont = 0;
    private bool wasAwake = false;
    public GameObject parent;
    private float decelcoef = 768f / Screen.height;
    private float firstPosX = 0f;
    private bool upToDown = true;

    private int numberBegin = 0;
    private int numberEnd = 0;
    private int delta = 0;
    private bool changePos = false;

    public void SetNumberFont(int number)
    {
        numberFont = number;
    }
        

    private void MyAwake()
    {

        if (wasAwake)
            return;

        for (int i = 0; i < font.Length; i++ )
        {
            font[i].width *= decelcoef;
            font[i].height *= decelcoef;
        }

        wasAwake = true;
    }
    
    private void Awake()
    {
        MyAwake();
        Show(138, 1385, false);
    }

	// Update is called once per frame
	private void Update()
    {    
        if (delta != 0)
        {
            if (!isAnim())
            {
                if ((numberBegin < numberEnd) && (numberBegin + delta < numberEnd) || (numberBegin > numberEnd) && (numberBegin +delta > numberEnd))
                {
                    Display(numberBegin, numberBegin + delta, upToDown);
                    numberBegin += delta;
                    changePos = false;
                }
                else
                {
                    Display(numberBegin, numberEnd, upToDown);
                    delta = 0;
                    changePos = true;
                }
            }
            else
            {
                SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>();

                foreach (SpriteText st in sts)
                {
                     st.ClippingRect = new Rect3D(new Rect(-512, parent.transform.position.y - font[numberFont].height / 2, 1024, font[numberFont].height)); 
                }
            }
        }
        
        if (changePos)
        {
            if (!isAnim())
            {
                changePos = false;

                CreateDestroyNumber(numberEnd);
                SetPosition(true, true, true, true, false);
                Display(numberEnd);
            }
        }
    }

    public void Show(int x)
    {
        CreateDestroyNumber(x);
        SetPosition(true, true, true, false, false);
        Display(x);
    }
    
    public void Show(int begin, int end, bool moveUpToDown)
    {
        Show(begin);
        if (GetDigit(begin) < GetDigit(end))
            CreateDestroyNumber(end);
       

        numberBegin = begin;
        numberEnd = end;
        delta = (end - begin) / standartStep;

        if (delta == 0)
        {
            if (end > begin)
                delta = 1;
            else
                delta = -1;
        }

        upToDown = moveUpToDown;
    }


    private void CreateDestroyNumber(int x)
    {
        int newDigit = GetDigit(x);

        if (newDigit == digit)
            return;


        if (newDigit > digit)
        {
            for (int i = 0; i < newDigit - digit; i++)
            {
                GameObject goTo = Radical.AddChild(parent, font[numberFont].prSpriteText.transform);
                goTo.name = (digit + i).ToString();
                goTo.AddComponent<IgMainMenu_StandartGUIAnimations>();

                GameObject goChild = Radical.AddChild(goTo, font[numberFont].prSpriteText.transform);
                goChild.name = "child";
            }
        }
        else
        {
            SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>(true);

            for (int i = 0; i < sts.Length; i++)
            {
                if ((string.Compare(sts[i].gameObject.name, "child") != 0) && (int.Parse(sts[i].gameObject.name) >= newDigit))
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

    private void SetPosition(bool changeFirstPosX, bool changeX, bool changeY , bool animX, bool animY)
    {
        if (changeFirstPosX)
        {
            firstPosX = font[numberFont].width * 0.5f;

            if (alig == Alignment.left)
                firstPosX += (float)font[numberFont].width * digit;
            if (alig == Alignment.center)
                firstPosX += (float)font[numberFont].width * digit * 0.5f;
            if (alig == Alignment.right)
                firstPosX = firstPosX;
        }

        IgMainMenu_StandartGUIAnimations[] stgui = parent.GetComponentsInChildren<IgMainMenu_StandartGUIAnimations>();

        for (int i = 0; i < stgui.Length; i++)
        {
            for (int j = 0; j < digit; j++)
            {
                if (string.Compare(stgui[i].gameObject.name, j.ToString()) == 0)
                {
                    float x = firstPosX  - j * font[numberFont].width;
                    float xOld = stgui[i].gameObject.transform.localPosition.x;

                    float y = 0f;
                    float yOld = stgui[i].gameObject.transform.localPosition.y;

                    if ((!animX) && (!animY))
                    {
                        if (changeX && changeY)
                            stgui[i].gameObject.transform.localPosition = new Vector3(x, y, -1);
                        if (changeX && !changeY)
                            stgui[i].gameObject.transform.localPosition = new Vector3(x, yOld, -1);
                        if (!changeX && changeY)
                            stgui[i].gameObject.transform.localPosition = new Vector3(xOld, y, -1);
                    }
                    
                    if (animX && animY)
                    {
                        if (changeX && changeY)
                            stgui[i].AnimationMove(new Vector3(x, y - 1), standartTime / standartStep);
                        if (changeX && !changeY)
                            stgui[i].AnimationMove(new Vector3(x, yOld - 1), standartTime / standartStep);
                        if (!changeX && changeY)
                            stgui[i].AnimationMove(new Vector3(xOld, y - 1), standartTime / standartStep);
                    }

                    if (animX && !animY)
                    {
                        if (changeX && changeY)
                        {
                            stgui[i].gameObject.transform.localPosition = new Vector3(xOld, y, -1);
                            stgui[i].AnimationMove(new Vector3(x, y - 1), standartTime / standartStep);
                        }
                        if (changeX && !changeY)
                            stgui[i].AnimationMove(new Vector3(x, yOld - 1), standartTime / standartStep);

                        if (!changeX && changeY)
                            stgui[i].gameObject.transform.localPosition = new Vector3(xOld, y, -1);
                    }

                    if (!animX && animY)
                    {
                        if (changeX && changeY)
                        {
                            stgui[i].gameObject.transform.localPosition = new Vector3(x, yOld, -1);
                            stgui[i].AnimationMove(new Vector3(x, y - 1), standartTime / standartStep);
                        }
                        if (changeX && !changeY)
                            stgui[i].gameObject.transform.localPosition = new Vector3(x, yOld, -1);

                        if (!changeX && changeY)
                            stgui[i].AnimationMove(new Vector3(xOld, y - 1), standartTime / standartStep);
                    }
                }
           }
        }
        
    }

    private void SetPositionChild(bool isUp)
    {
        SpriteText[] sts = parent.GetComponentsInChildren<SpriteText>(true);

        for (int i = 0; i < sts.Length; i++)
        {
            if (string.Compare(sts[i].gameObject.name, "child") == 0)
            {
                if (isUp)
                    sts[i].gameObject.transform.localPosition = new Vector3(0, font[numberFont].height, -1);
                else
                    sts[i].gameObject.transform.localPosition = new Vector3(0, -font[numberFont].height, -1);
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
                    if (j < GetDigit(x))
                    {
                        int multiply = 1;
                        for (int k = 0; k < j; k++)
                            multiply *= 10;

                        sts[i].Text = ((int)(x / multiply) % 10).ToString();
                    }
                    else
                    {
                        sts[i].Text = string.Empty;
                    }
                }
            }
        }
    }

    private void Display(int begin, int end, bool moveUpToDown)
    {
        SetPosition(false, true, true, false, false);
        Display(begin);
        SetPositionChild(moveUpToDown);

        SpriteText[] sts;
        SpriteText child = null;

        IgMainMenu_StandartGUIAnimations[] stgui = parent.GetComponentsInChildren<IgMainMenu_StandartGUIAnimations>();

        for (int i = 0; i < stgui.Length; i++)
        {
            for (int j = 0; j < digit; j++)
            {
                if (string.Compare(stgui[i].gameObject.name, j.ToString()) == 0)
                {
                    sts = stgui[i].GetComponentsInChildren<SpriteText>();

                    if (sts.Length != 2)
                        Debug.LogError("Error 1");

                    for (int k = 0; k < sts.Length; k++)
                        if (sts[k].gameObject.name == "child")
                            child = sts[k];

                    if (j < GetDigit(end))
                    {
                        int multiply = 1;
                        for (int k = 0; k < j; k++)
                            multiply *= 10;

                        if (child == null)
                            Debug.LogError("Error");
                        child.Text = ((int)(end / multiply) % 10).ToString();
                    }
                    else
                    {
                        child.Text = string.Empty;
                    }
                    
                    if (string.Compare(sts[0].Text, sts[1].Text) != 0)
                    {
                        if (moveUpToDown)
                        {
                            stgui[i].AnimationMove(new Vector3(stgui[i].gameObject.transform.localPosition.x, -font[numberFont].height, -1), standartTime / standartStep);
                        }
                        else
                        {
                            stgui[i].AnimationMove(new Vector3(stgui[i].gameObject.transform.localPosition.x, font[numberFont].height, -1), standartTime / standartStep);
                        }
                    }
                }
            }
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
}
