/*
 * Handles an object while the player places it. Start puts every child sprite on the "dragging"
 * layer and moves the object to z -1, remembering its old z. Each drag frame pauses camera
 * movement, moves the object to the pointer and tints it white or red from Game.IsPlacementValid.
 * Releasing the mouse resumes the camera and returns the sprites to "world". OnDestroy restores
 * the saved z.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DraggingObject : MonoBehaviour
{
    private float origZ;

    private void Start()
    {
        SpriteRenderer[] components = this.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer s in components)
        {
            s.sortingLayerName = "dragging";
        }

        Vector3 currentLocation = this.gameObject.transform.position;
        origZ = this.gameObject.transform.position.z;
        this.gameObject.transform.position = new Vector3(
            currentLocation.x,
            currentLocation.y,
            -1);
    }

    private void OnDestroy()
    {
        Vector3 currentLocation = this.gameObject.transform.position;
        this.gameObject.transform.position = new Vector3(
            currentLocation.x,
            currentLocation.y,
            origZ);
    }

    void OnMouseDrag()
    {   
        Camera.main.GetComponent<CameraMovement>().pause = true;

        // Convert your mouse position to world position
        var mousePosition = Input.mousePosition;
        // The z is set to the camera's distance from the z = 0 plane, so the converted point lands
        // on that plane. For example, a camera at z -10 gives 10.
        mousePosition.z = -Camera.main.transform.position.z;

        Vector3 pos = Camera.main.ScreenToWorldPoint(mousePosition);

        this.gameObject.transform.position = new Vector3(
            pos.x,
            pos.y,
            -1);

        // The layer is reapplied on every drag frame because OnMouseUp sets it back to "world"
        // between drags.
        var components = this.GetComponentsInChildren<SpriteRenderer>();
        foreach (var component in components) {
            component.sortingLayerName = "dragging";
        } 

        if(Game.Instance.IsPlacementValid(this.gameObject.GetComponent<GameEntity>())){
            this.GetComponent<SpriteRenderer>().color = Color.white;
        }else{
            this.GetComponent<SpriteRenderer>().color = Color.red;
        } 
    }

    void OnMouseUp()
    {
        Camera.main.GetComponent<CameraMovement>().pause = false;

        var components = this.GetComponentsInChildren<SpriteRenderer>();
        foreach (var component in components) {
            component.sortingLayerName = "world";
        }
    }

    /// <summary>
    /// Collisions tint the sprite as well, so whichever of these handlers or the drag check runs
    /// last decides the colour.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        Debug.Log("OnCollisionEnter2D");
        //set color red  
        gameObject.GetComponent<SpriteRenderer>().color = Color.red;
    }

    void OnCollisionExit2D(Collision2D collisionInfo)
    {
        Debug.Log("OnCollisionExit2D");
        //set color white
        gameObject.GetComponent<SpriteRenderer>().color = Color.white;

    }

    void Update ()
    {
        // The HUD is found by object name on every frame and asked to refresh its build panel.
        HUD hud = GameObject.Find("HUD").GetComponent<HUD>();
        hud.UpdateBuildPanel();
        
        SpriteRenderer spriteRen = GetComponent<SpriteRenderer>();
        if (spriteRen != null)
        {
            GetComponent<SpriteRenderer>().sortingOrder = 1;
        }
    }
}
