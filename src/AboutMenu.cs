using UnityEngine;
using UnityEngine.UI;

public class AboutMenu : MonoBehaviour
{
    public GameObject premiumButton;
    void Start() 
    {    
        // The premium button stays visible unless the user is premium; it is only checked once,
        // when the menu starts.
        if(GameManager.Instance.isPaidUser)
            premiumButton.SetActive(false);        
    }
    
    void Update() 
    {        
    
    }
    
    public void DismissAbout()
    {
        this.gameObject.GetComponent<Animator>().SetBool("hideMe", true);
        transform.parent.GetComponent<Animator>().SetBool("dontHideMe", false);
    }   
    
    
    public void OpenURL(string url)
    {
        // The URL is opened, and also passed to the HUD as particle text at the screen center,
        // with a scale of 1 and no delay.
        Application.OpenURL(url);
        HUD.Instance.AddParticle(null, url, HUD.Instance.GetCenter(), 1.0f, 0.0f);
    }
    
}
