/*
 * Holds a DataModelMesh with a buffer string, a completion flag, a missing-mesh flag and design
 * and group IDs; no methods.
 */
using UnityEngine;
using System.Security.Cryptography;
using System;
using Random = UnityEngine.Random;
using BabylonExport.Entities;

public class ConvertableDataModelMesh
{
    public bool complete;
    public DataModelMesh dataModelMesh;
    public string bufferString;
    public bool bMissingMeshesInDrawer;
    public string sDesignID;
    public string groupId;
};
