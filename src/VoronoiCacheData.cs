using UnityEngine;

public partial class VoronoiCacheData
{
}
