/*
 * Grows and fades a splash over one second, then destroys it. OnEnable captures the starting scale
 * and colour from a per-instance copy of the renderer's material, Update eases both towards the
 * final values, and OnDestroy frees the copied material.
 */
using UnityEngine;

public class PursuerPoolSplash : MonoBehaviour
{
    public Vector3 finalScale = new Vector3(0.6f, 0.6f, 0.6f);
    
    private Vector3 originalScale = new Vector3();
    
    private float t = 0;
    
    
    private Material mat;
    
    private Color originalColour = new Color();
    private Color finalColour = new Color();
    private int _MainColor = Shader.PropertyToID("_MainColor");
    
    private void OnEnable()
    {
        originalScale = transform.localScale;
        if (mat == null)
        {
            Renderer rend = GetComponent<Renderer>();
            // Copies the shared material so fading the alpha doesn't affect other renderers using
            // it; it is created once and reused on later enables.
            mat = new Material(rend.sharedMaterial);
            rend.sharedMaterial = mat;
        }
        
        originalColour = mat.GetColor(_MainColor);
        finalColour = originalColour;
        finalColour.a = 0;
    }
    
    private void OnDestroy()
    {
        if (mat != null)
        {
            DestroyImmediate(mat);
            mat = null;
        }
    }
    
    void Update()
    {
        t += Time.deltaTime;
        // Squaring t eases in: at t 0.5 the change is only a quarter done.
        transform.localScale = Vector3.Lerp(originalScale, finalScale, t * t);
        mat.SetColor(_MainColor, Color.Lerp(originalColour, finalColour, t * t));
        if (t >= 1f)
        {
            Destroy(gameObject);
        }
    }
}
