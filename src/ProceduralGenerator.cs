/*
 * Builds a chain of track sections: a fixed first section, then random prefabs, each placed at a
 * random angle from the previous one and linked through PlayerBase.NextBase. The list bases holds
 * each spawned section's PlayerBase in spawn order, so index i is the ith section. A two-key
 * Bezier spline spans the last reached section and the next one; GenerateInitial places it over
 * sections 0 and 1, and UpdateSpline moves it forward one section per call. ResetToInitialState
 * clears the children and the list so generation can start again from index 0.
 */
using System.Collections.Generic;
using BezierCurves;
using DG.Tweening;
using SmartData.SmartEvent;
using UnityEngine;
using Random = UnityEngine.Random;

public class ProceduralGenerator : MonoBehaviour
{
    [SerializeField] private GameObject[]       sections;
    [SerializeField] private GameObject         firstSection;
    [SerializeField] private PlayerController   player;
    [SerializeField] private BezierCurve3D      spline;
    [SerializeField] private EventDispatcher    OnGenerateFirstSectionDispatcher;
    
    //Private Variables
    public Vector3 SectionLenght = new Vector3(15, 10, 5);
    /// <summary>
    /// Number of random sections spawned after the first one, so bases holds five entries after
    /// GenerateInitial.
    /// </summary>
    private int initialSections = 4;
    private int currSectionReached;
    private List<PlayerBase> bases;
    /// <summary>
    /// Local handle offsets for spline key 1, seven units behind and ahead along the key's z axis.
    /// </summary>
    private Vector3 controlPointBefore = new Vector3(0, 0, -7);
    private Vector3 controlPointAfter = new Vector3(0, 0, 7);
    
    private GameSettings gameSettings;

    private void Awake()
    {
        gameSettings = GameSettings.Instance;
        bases = new List<PlayerBase>();
    }

    public void ResetToInitialState()
    {
        currSectionReached = 0;
        UnityHelper.DestroyAllChildren(transform);
        bases?.Clear();
    }

    // CALLBACK FROM SPALSH SCREEN
    public void StartGame()
    {
        GenerateInitial();
    }

    // CALLED FIRST THING WHEN GAME STARTS
    public void GenerateInitial()
    {
        // first object
        PlayerBase instance = Instantiate(firstSection, transform).GetComponentInChildren<PlayerBase>();
        bases.Add(instance);
        var key = spline.KeyPoints[0];
        // The parent of each PlayerBase is treated as the section root throughout, because
        // PlayerBase sits on a child object.
        key.Position = bases[0].transform.parent.position;
        key.LeftHandlePosition  = -Vector3.forward * SectionLenght.z;
        key.RightHandlePosition = Vector3.forward  * SectionLenght.z;

        // random sections
        for (int i = 0; i < initialSections; i++)
        {
            SpawnSection();
        }

        // repositionate spline
        Transform lastTrans = bases[1].transform.parent;
        var key1 = spline.KeyPoints[1];
        key1.Position = lastTrans.position;
        key1.LeftHandleLocalPosition  = controlPointBefore;
        key1.RightHandleLocalPosition = controlPointAfter;
        
        // set init base
        player.CurrentBase = bases[0];
        
        OnGenerateFirstSectionDispatcher?.Dispatch();
    }

    public void SpawnSection()
    {
        // Sections spawn unparented and are then parented to the previous section, so the rotation
        // and position below are relative to it.
        GameObject section = Instantiate(sections[Random.Range(0, sections.Length)]);
        var trans = section.transform;
        var instance = section.GetComponentInChildren<PlayerBase>();
        bases.Add(instance);

        // This needs an earlier base, which GenerateInitial guarantees by adding the first section
        // before any spawn.
        var previousBase= bases[bases.Count - 2];
        previousBase.NextBase = instance;

        var previous = previousBase.transform.parent;

        trans.rotation = previous.rotation;

        trans.SetParent(previous);
        var XRand = Random.Range(gameSettings.xAxisRotationMinMax.x, gameSettings.xAxisRotationMinMax.y);
        var YRand = Random.Range(gameSettings.yAxisRotationMinMax.x, gameSettings.yAxisRotationMinMax.y);

        // Adds the random pitch and yaw on top of the previous section's rotation.
        trans.Rotate(XRand, YRand, 0, Space.Self);

        // Example: with local x 30 and y 0, the vector (sin 0, sin 30, cos 0 + cos 30) is (0, 0.5,
        // 1.866), and scaling by (15, 10, 5) gives the offset (0, 5, 9.33).
        float thetax = trans.localRotation.eulerAngles.x;
        float thetaY = trans.localRotation.eulerAngles.y;
        var yVar = Mathf.Sin(thetax * Mathf.Deg2Rad);
        var xVar = Mathf.Sin(thetaY * Mathf.Deg2Rad);
        var yPos = Mathf.Cos(thetax * Mathf.Deg2Rad);
        var xPos = Mathf.Cos(thetaY * Mathf.Deg2Rad);

        trans.localPosition = Vector3.Scale(new Vector3(xVar, yVar, (xPos + yPos)), SectionLenght);

        // Reparenting to the generator keeps the world pose but makes every section a child that
        // ResetToInitialState destroys.
        trans.SetParent(transform);
    }

    public void UpdateSpline()
    {
        // The first call only marks section 0 as reached, because GenerateInitial already placed
        // the spline over sections 0 and 1.
        if (currSectionReached == 0)
        {
            currSectionReached++;
            return;
        }

        // Example: on the second call the counter becomes 2, key 0 takes key 1's pose at section
        // 1, and key 1 moves to section 2.
        currSectionReached++;
        
        var key1 = spline.KeyPoints[1];
        
        spline.KeyPoints[0].transform.rotation = bases[currSectionReached - 1].transform.rotation;
        spline.KeyPoints[0].Position                = key1.Position;
        spline.KeyPoints[0].LeftHandleLocalPosition  = key1.LeftHandleLocalPosition;
        spline.KeyPoints[0].RightHandleLocalPosition = key1.RightHandleLocalPosition;

        // bases must already contain this index, so SpawnSection has to stay ahead of the sections
        // being reached.
        var currBase = bases[currSectionReached];
        key1.transform.rotation = currBase.transform.parent.rotation;
        key1.Position                = currBase.transform.parent.position;
        key1.LeftHandleLocalPosition = controlPointBefore;
        key1.RightHandleLocalPosition = controlPointAfter;
    }

    public void ChangeColorScheme()
    {
        gameSettings.SelectNewColorScheme();
    }
}
