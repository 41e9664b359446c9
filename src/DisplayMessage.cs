/*
 * Shows a text message by clearing the Animator's "isHidden" flag, hides it two seconds later and
 * destroys the whole object 0.1 seconds after hiding, so each instance shows one message.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DisplayMessage : MonoBehaviour {
    public Text messageLabel;

    public void ShowWithMessage(string msg) {
        gameObject.SetActive(true);
        gameObject.GetComponent<Animator>().SetBool("isHidden", false);
        messageLabel.text = msg;
        StartCoroutine("WaitAndHide");
    }

    public void Hide() {
        gameObject.GetComponent<Animator>().SetBool("isHidden", true);
        StartCoroutine("CheckIfHidden");
    }

    IEnumerator CheckIfHidden() {
        yield return new WaitForSeconds(0.1f);
        Destroy(gameObject);
    }

    IEnumerator WaitAndHide() {
        yield return new WaitForSeconds(2);
        Hide();
    }

}
