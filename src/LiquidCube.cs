/*
 * Simulates liquid in a tilting container by drawing an eight-vertex box whose top corners rise
 * and fall with the object's tilt. The liquid's height drains while any corner passes spillHeight
 * or the object is nearly upside down. OnEnable picks a random start height and builds the mesh.
 * The Start coroutine snapshots the tilt into pRightY/pForwardY about once a second, restarts the
 * lerpT clock and decides culling. LateUpdate then reshapes the top corners, blending from that
 * snapshot so the surface sloshes, and uploads them unless culled. Once height falls below
 * minHeight, particle emission is wound down and the component removes itself.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class LiquidCube : MonoBehaviour 
{
    private const float CullEffectAtDistance = 15f;
    /// <summary>
    /// Square of the 15-unit distance, so the cull test in Start can compare against a squared
    /// distance directly.
    /// </summary>
    private const float CullEffectAtDistanceSqr = 225f;
    private Vector3[] vertices;
    public ParticleSystem liquidParticles;
    public ParticleSystem stopParticlesWhenEmpty;
    /// <summary>
    /// Seconds since the last tilt snapshot, kept below 1 by the Start loop and used by SetVertices
    /// as the blend weight toward the live tilt.
    /// </summary>
    private float lerpT;
    private float rightY;
    private float forwardY;
    /// <summary>
    /// Tilt offsets captured at the last snapshot, on the same scale as rightY and forwardY; they
    /// are the starting point of the slosh blend.
    /// </summary>
    private float pRightY;
    private float pForwardY;
    /// <summary>
    /// Set by SetVertices on a large tilt change and consumed by the Start loop, which takes a
    /// fresh snapshot on its next pass.
    /// </summary>
    private bool resetLerp;
    /// <summary>
    /// True when no player transform is known or it is beyond the cull distance; it skips the slosh
    /// blend and the mesh upload but not draining.
    /// </summary>
    private bool cull;
    /// <summary>
    /// Mirrors the enabled state of the liquidParticles emission, so the module is only toggled
    /// when the spill state changes.
    /// </summary>
    private bool emitting;
    private Transform mainCameraTransform;
    private Mesh thisMesh;
    private MeshFilter thisMeshFilter;
    private const float BigChangeThreshold = 0.05f;
    private const float PingPongLength = 0.2f;
    /// <summary>
    /// Reciprocal of PingPongLength, scaling Mathf.PingPong's 0..0.2 output to 0..1.
    /// </summary>
    private const float PingPongLengthRecip = 5f;

    public float minStartHeight = 0.1f;
    public float maxStartHeight = 0.19f;

    private void OnEnable()
    {
        thisMeshFilter = GetComponent<MeshFilter>();
        // Height is randomised before CreateMesh, so the top vertices start somewhere between
        // minStartHeight and maxStartHeight.
        height = Mathf.Lerp(minStartHeight, maxStartHeight, Random.value);
        Init();
        CreateMesh();
    }
    /// <summary>
    /// Pairs with OnEnable, which builds a new mesh each time. If LateUpdate has already destroyed
    /// the mesh, Unity's null check makes this a no-op.
    /// </summary>
    private void OnDisable()
    { if (thisMesh) DestroyImmediate(thisMesh); }

    /// <summary>
    /// Width and depth are read only when CreateMesh runs, so changing them later does not resize
    /// an existing mesh; height keeps changing as liquid drains.
    /// </summary>
    public float halfWidth = 0.05f;
    public float height = 0.2f;
    public float halfDepth = 0.05f;
    public float spillHeight = 0.2f;
    public float spillSpeed = 0.2f;

    public float minHeight = 0.02f;
    public float tiltAmount = 0.15f;

    private void Init()
    {
        vertices = new Vector3[8];
    }

    private IEnumerator Start()
    {
        emitting = false;
        ParticleSystem.EmissionModule emission = liquidParticles.emission;
        // Emission starts off; SetVertices turns it on only while liquid spills or the object is
        // inverted.
        emission.enabled = false;

        yield return null;

        mainCameraTransform = EntityManager.MainPlayerTransform;

        // Each pass resumes once per frame after Update, so LateUpdate sees the lerpT and snapshot
        // set in the same frame.
        while (true)
        {
            lerpT += Time.deltaTime;
            // About once a second, or right after a big tilt change, the current tilt becomes the
            // new blend start and lerpT restarts, so the slosh begins again from there.
            if (lerpT >= 1f || resetLerp)
            {
                resetLerp = false;
                lerpT = 0f;
                pRightY = transform.right.y * 0.5f * -tiltAmount;
                pForwardY = transform.forward.y * 0.5f * -tiltAmount;
                // Culling is only re-evaluated at these snapshots, so it can lag behind the
                // player's movement by up to about a second.
                cull = mainCameraTransform == null || PrideTor.DistanceSqr(mainCameraTransform.position, transform.position) > CullEffectAtDistanceSqr;
            }
            yield return null;
        }
    }

    private void CreateMesh()
    {
        thisMesh = new Mesh();
        int[] triangles = new int[36]; //6 vertices make up a quad, 6 quads make up a cube

        // Bottom corners sit at y = 0 and top corners at y = height; indices 4 to 7 are the top
        // corners that SetVertices later moves.
        vertices[0] = new Vector3(-halfWidth, 0, -halfDepth);
        vertices[1] = new Vector3(halfWidth, 0, -halfDepth);
        vertices[2] = new Vector3(-halfWidth, 0, halfDepth);
        vertices[3] = new Vector3(halfWidth, 0, halfDepth);
        vertices[4] = new Vector3(-halfWidth, height, -halfDepth);
        vertices[5] = new Vector3(halfWidth, height, -halfDepth);
        vertices[6] = new Vector3(-halfWidth, height, halfDepth);
        vertices[7] = new Vector3(halfWidth, height, halfDepth);

        //Normals
        Vector3[] normals = new Vector3[8];
        // Each normal is the corner's position normalised from the base centre, so bottom-corner
        // normals are horizontal and top-corner ones lean upward; all faces share these eight
        // vertices.
        normals[0] = vertices[0].normalized;
        normals[1] = vertices[1].normalized;
        normals[2] = vertices[2].normalized;
        normals[3] = vertices[3].normalized;
        normals[4] = vertices[4].normalized;
        normals[5] = vertices[5].normalized;
        normals[6] = vertices[6].normalized;
        normals[7] = vertices[7].normalized;
        //Tangents
        Vector4[] tangents = new Vector4[8];
        // Casting the cross product to Vector4 leaves w at 0.
        tangents[0] = (Vector4)Vector3.Cross(normals[0], Vector3.down);
        tangents[1] = (Vector4)Vector3.Cross(normals[1], Vector3.down);
        tangents[2] = (Vector4)Vector3.Cross(normals[2], Vector3.down);
        tangents[3] = (Vector4)Vector3.Cross(normals[3], Vector3.down);
        tangents[4] = (Vector4)Vector3.Cross(normals[4], Vector3.up);
        tangents[5] = (Vector4)Vector3.Cross(normals[5], Vector3.up);
        tangents[6] = (Vector4)Vector3.Cross(normals[6], Vector3.up);
        tangents[7] = (Vector4)Vector3.Cross(normals[7], Vector3.up);

        //DOWN
        triangles[0] = 0; triangles[1] = 1; triangles[2] = 2;
        triangles[3] = 2; triangles[4] = 1; triangles[5] = 3;
        //TOP
        triangles[6] = 4; triangles[7] = 6; triangles[8] = 5;
        triangles[9] = 6; triangles[10] = 7; triangles[11] = 5;

        //LEFT
        triangles[12] = 0; triangles[13] = 2; triangles[14] = 6;
        triangles[15] = 0; triangles[16] = 6; triangles[17] = 4;
        //RIGHT
        triangles[18] = 1; triangles[19] = 7; triangles[20] = 3;
        triangles[21] = 1; triangles[22] = 5; triangles[23] = 7;

        //BACK
        triangles[24] = 0; triangles[25] = 4; triangles[26] = 5;
        triangles[27] = 0; triangles[28] = 5; triangles[29] = 1;

        //FRONT
        triangles[30] = 3; triangles[31] = 7; triangles[32] = 6;
        triangles[33] = 3; triangles[34] = 6; triangles[35] = 2;

        thisMesh.vertices = vertices;
        thisMesh.normals = normals;
        thisMesh.tangents = tangents;
        // The triangle lists above wind every face clockwise as seen from outside the box, which
        // Unity treats as front-facing.
        thisMesh.triangles = triangles;
        thisMeshFilter.sharedMesh = thisMesh;
    }

    private void LateUpdate()
    {
        // SetVertices runs even when culled, so spilling and draining continue off-screen; only
        // the mesh upload is skipped.
        SetVertices();
        if (height < minHeight)
        {
            // Destroy(this) below removes only this component; the GameObject and its particle
            // systems remain, with liquidParticles winding down through the added
            // StopParticleEmission.
            if (thisMesh) DestroyImmediate(thisMesh);
            StopParticleEmission stopParticleEmission = liquidParticles.gameObject.AddComponent<StopParticleEmission>();
            stopParticleEmission.minLifetime = 0.3f;
            stopParticleEmission.maxLifetime = 0.7f;
            if (stopParticlesWhenEmpty)
            {
                ParticleSystem.EmissionModule emission = stopParticlesWhenEmpty.emission;
                emission.enabled = false;
            }
            Destroy(this);
        }
        else if (!cull) ApplyVertices();
    }

    private void SetVertices()
    {
        Quaternion thisQuaternion = transform.rotation;
        // These use the same 0.5 * -tiltAmount scale as the snapshots in Start, so they can be
        // compared directly with pRightY and pForwardY.
        rightY = PrideTor.GetYValueFromQuaternionVectorMultiplication(thisQuaternion, PrideTor.Vector3Right) * 0.5f * -tiltAmount;
        forwardY = PrideTor.GetYValueFromQuaternionVectorMultiplication(thisQuaternion, PrideTor.Vector3Forward) * 0.5f * -tiltAmount;

        if (!cull)
        {
            if (Mathf.Abs(rightY - pRightY) > BigChangeThreshold || Mathf.Abs(forwardY - pForwardY) > BigChangeThreshold)
            {
                resetLerp = true;
            }

            // rT rises from 0 to 1 over 0.2 s and falls back over the next 0.2 s, repeating, while
            // lerpT shifts the weight toward the live value. Example: pRightY 0, live 0.04, lerpT
            // 0.1 gives rT 0.5, Lerp 0.02, and 0.02 * 0.9 + 0.04 * 0.1 = 0.022.
            float rT = Mathf.PingPong(lerpT, PingPongLength) * PingPongLengthRecip;
            rightY = Mathf.Lerp(pRightY, rightY, rT) * (1f - lerpT) + rightY * lerpT;
            forwardY = Mathf.Lerp(pForwardY, forwardY, rT) * (1f - lerpT) + forwardY * lerpT;
        }

        // Corner heights tilt the surface around its centre. Example: height 0.19, tiltAmount 0.15
        // and a right-axis y of -0.5 give rightY 0.0375, so frontRight and backRight reach 0.2275
        // and exceed the default spillHeight 0.2.
        float frontLeft = height + -rightY - forwardY;
        float frontRight = height + rightY - forwardY;
        float backLeft = height + -rightY + forwardY;
        float backRight = height + rightY + forwardY;

        if (frontLeft > spillHeight || frontRight > spillHeight || backLeft > spillHeight || backRight > spillHeight)
        {
            if (!emitting)
            {
                emitting = true;
                ParticleSystem.EmissionModule emission = liquidParticles.emission;
                emission.enabled = true;
            }
            // Draining is scaled by frame time: 0.2 per second at the default spillSpeed.
            height -= spillSpeed * Time.deltaTime;
        }
        else
        {
            if (emitting)
            {
                emitting = false;
                ParticleSystem.EmissionModule emission = liquidParticles.emission;
                emission.enabled = false;
            }
        }

        // Top corners are clamped at 0 so the surface never drops below the bottom face.
        vertices[4].y = frontLeft < 0 ? 0 : frontLeft;
        vertices[5].y = frontRight < 0 ? 0 : frontRight;
        vertices[6].y = backLeft < 0 ? 0 : backLeft;
        vertices[7].y = backRight < 0 ? 0 : backRight;

        // When the up-axis y falls below 0.05 the liquid drains whatever the corners do, and
        // faster the more inverted it is. An up.y of -1 gives a factor of 2.05, or 0.41 per second
        // with spillHeight 0.2.
        if (PrideTor.GetYValueFromQuaternionVectorMultiplication(thisQuaternion, PrideTor.Vector3Up) < BigChangeThreshold)
        {
            height -= Time.deltaTime * spillHeight * (1f + -(transform.up.y - BigChangeThreshold));
            if (!emitting)
            {
                emitting = true;
                ParticleSystem.EmissionModule emission = liquidParticles.emission;
                emission.enabled = true;
            }
        }
    }

    private void ApplyVertices()
    {
        thisMesh.vertices = vertices;
        thisMeshFilter.sharedMesh = thisMesh;
    }
}
