using UnityEngine;

public class BendRails : MonoBehaviour
{
    public Vector3 bendLocation;

    public Vector3 translation = new Vector3(-16.0f, 12.5f);

    private Vector3 translatedBendLoc;

    public float bendWidth = 2.0f;

    public float bendTime = 0.5f;

    private bool didExplode = false;

    private bool didBend = false;

    private int closestIndex = 0;

    private UnityEngine.U2D.Spline spline;
    public GameObject ExplosionPrefab;

    public GameObject FirePrefab;

    void Start()
    {
       // The bend point is searched in the rail's own spline space, so the world bend location is
       // shifted by translation first. Example: bend (20, 0) with the default translation gives
       // (4, 12.5).
       translatedBendLoc = bendLocation + translation;
       UnityEngine.U2D.SpriteShapeController spriteShapeController = GetComponent<UnityEngine.U2D.SpriteShapeController>();
       spline = spriteShapeController.spline;
        // Start only finds the rail point to bend from. The explosion, the fire and the bending are done in FixedUpdate

        // Find the clostes point in the Rail spline to the translated bend
        int pointCount = spline.GetPointCount();
        // Starts at the largest float so the first point always becomes the closest one.
        float minDist = float.MaxValue;
        
        for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
        {
            float distFromBend = Vector3.Distance(spline.GetPosition(pointIndex), translatedBendLoc);
            if (distFromBend < minDist)
            {
                minDist = distFromBend;
                closestIndex = pointIndex;
            }
        }

        // Add one to the closest index because the MineCart might be at the edge of the exploding, bending rails.
        // So, remove an additional rail section(point) so that it's outside the area
        closestIndex++;
    }

    void FixedUpdate()
    {
        // The explosion (and fire) occur after a delay.
        if (!didExplode && Time.time >= bendTime)
        {
            didExplode = true;

            // Explosion code
            GameObject explosion = Instantiate(ExplosionPrefab, bendLocation -  new Vector3(0.0f, 2.0f), Quaternion.identity);
            ExplosionBehavior explosionBehavior = explosion.GetComponent<ExplosionBehavior>();
            // Make sure explosion is at it's max
            explosionBehavior.MaxExplosionForce = 500.0f;
            explosionBehavior.DeathForce = 500.0f;
            
            GameObject fire = Instantiate(FirePrefab, explosion.transform.position, Quaternion.identity);
            ParticleSystem fireParticleSystem = fire.GetComponent<ParticleSystem>();
            fireParticleSystem.Play();
        }
        else if (didExplode && !didBend)
        {
            // Bending runs one physics step after the explosion, because the else branch is
            // skipped on the step that sets didExplode.
            didBend = true;
            // Bend code
            for (int x = 0; x < spline.GetPointCount() && closestIndex < spline.GetPointCount(); x++)
            {
                // Always removes at the same index, so later points shift down into it. Every
                // point from closestIndex onward is removed until the loop bound, which shrinks as
                // points go, meets x, or no point is left at closestIndex.
                spline.RemovePointAt(closestIndex);
            }
        }
    }
}
