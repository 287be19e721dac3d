using System.Collections;
using UnityEngine;

public partial class IgMainMenuAdvice
{
    /// <summary>
    /// Money flight time from the left point to the right one.
    /// </summary>
    private const float timeMoneyFly = 1.0f;

    /// <summary>
    /// Tap on the advice 'bubble': the first tap on an advice pays its money.
    /// </summary>
    private void Tap()
    {
        IgGUIManager.PlayGUIAudioSource(soundTap);

        if (numberTag >= adviceTap.Count || adviceTap[numberTag])
            return;

        adviceTap[numberTag] = true;

        // The next advice comes sooner.
        timeLastChange = Time.time - timeDeltaChange + timeDelayChange;

        if (IgPlayerProfile.instance.AdviceIsPaid(numberTag))
            return;

        IgPlayerProfile.instance.PayForAdvice(numberTag);
        IgPlayerProfile.instance.AddMoneyMain(amountMoney);
        IgPlayerProfile.instance.Save();

        StartCoroutine(MoneyFly());
    }

    private IEnumerator MoneyFly()
    {
        moneyPanel.BringIn();

        Vector3 from = posMoneyLeft.transform.position;
        Vector3 to = posMoneyRigth.transform.position;
        moneyFly.transform.position = from;
        moneyFly.BringIn();

        if (particle != null)
            particle.Play();

        IgGUIManager.PlayGUIAudioSource(soundMoney);

        float startTime = Time.time;
        while (Time.time < startTime + timeMoneyFly)
        {
            moneyFly.transform.position = Vector3.Lerp(from, to, (Time.time - startTime) / timeMoneyFly);
            yield return null;
        }
        moneyFly.transform.position = to;

        moneyFly.Dismiss();
        moneyPanel.Dismiss();
    }
}
