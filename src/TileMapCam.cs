/*
 * Singleton component on the main camera, added on first access to Shared. It caches the camera's
 * projection settings and, when they change, recomputes a scale and offset that turn a distance
 * along z into half the visible width and height. setPixelPerfecPosition uses them so one world
 * unit covers one screen pixel, and getKadraj returns the visible rectangle at a given world z.
 */
using System.Collections.Generic;
using UnityEngine;

using TileMap1;

using ExtensionsMethods;

using ES = ExtensionSaver;
using Savable = System.Collections.Generic.Dictionary<string, object>;

public sealed class TileMapCam : MonoBehaviour
{
    private static TileMapCam shared;

    /// <summary>
    /// Needs Camera.main; _tr and mainCam are assigned only here, so other members rely on Shared
    /// having been read first.
    /// </summary>
    public static TileMapCam Shared
    {
        get
        {
            if (!shared)
            {
                Camera main = Camera.main;
                shared = main.GetComponent<TileMapCam>();
                if (!shared)
                {
                    shared = main.gameObject.AddComponent<TileMapCam>();
                }
                shared._tr = shared.transform;
                shared.mainCam = main;
            }
            return shared;
        }
    }

    private Camera mainCam;
    private Vector2 camScale;
    private Vector2 camOffset;

    public Transform tr
    {
        get 
        { 
            return _tr; 
        }
    }

    private Transform _tr;

    private float ortographicSize;
    private float aspectRatio;
    private float fov;
    private bool isOrthographic;

    public void setPosition(Vector3 pos)
    {
        _tr.localPosition = pos;
    }

    public void setPixelPerfecPosition(Vector3 pos)
    {
        refreshProperties();
        if (mainCam.isOrthoGraphic)
        {
            _tr.localPosition = new Vector3(pos.x, pos.y, pos.z);
            // Half the screen height as orthographic size makes one unit one pixel.
            mainCam.orthographicSize = Screen.height * 0.5F;
        }
        else
        {
            // Places the camera where half the screen height equals the visible half-height; with
            // camScale.y 0.5 and a 600-pixel screen, z = -600. pos.z is ignored.
            _tr.localPosition = new Vector3(pos.x, pos.y, -(Screen.height * 0.5F - camOffset.y) / camScale.y);
        }
    }
    /// <summary>
    /// Recomputes only when projection type, aspect, or the active size/field of view changed.
    /// </summary>
    private void refreshProperties()
    {
        if (isOrthographic != mainCam.isOrthoGraphic ||
            aspectRatio != mainCam.aspect ||
            (mainCam.isOrthoGraphic ? ortographicSize != mainCam.orthographicSize : fov != mainCam.fieldOfView))
        {
            isOrthographic = mainCam.isOrthoGraphic;
            aspectRatio = mainCam.aspect;
            fov = mainCam.fieldOfView;
            ortographicSize = mainCam.orthographicSize;
            calculateCamScale();
        }
    }

    private void calculateCamScale()
    {
        if (mainCam.isOrthoGraphic)
        {
            camScale = new Vector2(0, 0);
            camOffset = new Vector2(mainCam.orthographicSize * mainCam.aspect, mainCam.orthographicSize);
        }
        else
        {
            camOffset = Vector2.zero;
            // Ray through the bottom-left screen corner in camera space; -x/z and -y/z give the
            // half-extent per unit of distance.
            Vector3 dir = mainCam.ScreenPointToRay(Vector3.zero).direction;
            dir = mainCam.transform.InverseTransformDirection(dir);
            camScale = new Vector2(-dir.x / dir.z, -dir.y / dir.z);
        }
    }

    /// <summary>
    /// Half extents are distance times camScale plus camOffset: orthographic uses only the offset,
    /// perspective only the scale. Example distance 600 with scale (0.667, 0.5): an 800x600
    /// rectangle centred on the camera.
    /// </summary>
    public Rect getKadraj(float z)
    {
        refreshProperties();

        Vector3 pos = _tr.position;
        z -= pos.z;

        float dx = z * camScale.x + camOffset.x;
        float dy = camScale.y * z + camOffset.y;

        return new Rect(pos.x - dx, pos.y - dy, 2 * dx, 2 * dy);
    }
}
