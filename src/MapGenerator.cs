/*
 * Streams map chunks around the tracker object while genMap is set. Each frame, chunks inside the
 * render window are reused by name or generated from the seed, and chunks outside it are
 * destroyed. Every tile of a chunk carries the chunk's name in Build's tile list, so pruning by
 * name removes them. With genMap off, each frame destroys every chunk and every Resource-tagged
 * object. The seed comes either from the player's id or from another client through the SendMap
 * RPC.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class MapGenerator : MonoBehaviour {

	public GameObject forestTile;
	public GameObject snowTile;
	public GameObject sandTile;
	public GameObject waterTile;
	public GameObject rareTile;

	public int xSize;
	public int ySize;

	public float noiseScale;

	/// <summary>
	/// Noise of the most recently generated chunk, indexed [x, y], with values 0–99.
	/// </summary>
	public int[,] tileSet;

	//Resource Tiles
	public GameObject woodTile;
	public GameObject stoneTile;
	public GameObject oreTile;
	public GameObject clayTile;

	public int seed;
	public List<GameObject> chunks = new List<GameObject>();

	/// <summary>
	/// Render window offsets in chunk units around the tracker's chunk; min is inclusive and max is
	/// exclusive.
	/// </summary>
	public int renderXMin;
	public int renderYMin;
	public int renderXMax;
	public int renderYMax;

	public bool myMap = true;

	public GameObject tracker;
	public bool genMap = false;

	public Build builder;

    void Start()
    {
        builder = FindObjectOfType<Build>();
    }
	void Update(){
		if (genMap)
		{
			// Dividing by the chunk size gives the tracker's chunk coordinate. The int cast
			// truncates toward zero, so x = −5 with xSize 10 gives −0.5, which becomes 0, the same
			// as x = 5.
			float xCheck = tracker.transform.position.x / xSize;
			float yCheck = tracker.transform.position.z / ySize;

			int xRenderMax = (int)xCheck + renderXMax;
			int xRenderMin = (int)xCheck + renderXMin;
			int yRenderMax = (int)yCheck + renderYMax;
			int yRenderMin = (int)yCheck + renderYMin;

			List<GameObject> renderedChunks = new List<GameObject>();

			for (int i = xRenderMin; i < xRenderMax; i++)
			{
				for (int j = yRenderMin; j < yRenderMax; j++)
				{
					// Chunks are identified only by the name "Chunk{i},{j}", so lookup and pruning
					// both depend on that exact format.
					if (!chunks.Exists(x => x.name == "Chunk" + i + "," + j))
					{
						renderedChunks.Add(GenChunk(i, j));
					}
					else renderedChunks.Add(chunks.Find(k => k.name == "Chunk" + i + "," + j));

				}
			}

			// Chunks outside the window are destroyed, and tiles sharing their name are dropped
			// from the builder's list.
			chunks.Except(renderedChunks).ToList().ForEach(x => { //LINQ expression, a bit confusing until you get into it
                chunks.Remove(x);
                Destroy(x);
                builder.tiles.RemoveAll(y => y.name == x.name);
            });
		}
		else
		{
            // Iterating a ToList copy lets the lambda remove items from chunks, which List.ForEach
            // on chunks itself would reject.
            chunks.ToList().ForEach(x => {
                chunks.Remove(x);
                Destroy(x);
                builder.tiles.RemoveAll(y => y.name == x.name);
            });
            // This also removes patches that ChunkIdentifier detached from their chunks.
            GameObject.FindGameObjectsWithTag("Resource").ToList().ForEach(x => { //LINQ expression, a bit confusing until you get into it
				Destroy(x);
			});
		}
	}

	public void GenerateMap(){

		if (myMap){
			// The first eight digits of the id become the seed; for example, "a1b2c3d4e5f6g7h8i9"
			// gives 12345678. Eight digits always fit an int, but an id with fewer than eight
			// digits makes Substring throw.
			seed = int.Parse(new string(FindObjectOfType<Connect>().id.Where(char.IsDigit).ToArray()).Substring(0, 8));
		}
		genMap = true;
	}

	public GameObject GenChunk(int _x, int _y){
		int xPos = _x * xSize;
		int yPos = _y * ySize;

		tileSet = Noise.GenerateNoiseMap(seed,xSize,ySize,_x,_y);
		GameObject newChunk = new GameObject("Chunk" + _x + "," + _y, typeof(ChunkIdentifier));
		newChunk.GetComponent<ChunkIdentifier>().pValue = Noise.GetChunkBiome(seed,_x,_y,10.0f);
		newChunk.GetComponent<ChunkIdentifier>().SetName();
		newChunk.transform.position = new Vector3(_x * 10, 0, _y * 10);
		chunks.Add(newChunk);
		// The chunk's biome picks the ground prefab and the cell's 0–99 noise picks a resource.
		// Forest spawns wood on 0–2 and stone on 3, Desert clay on 3–5, Tundra wood on 0 and stone
		// on 1–2, Rarething ore on 0–2, and Oasis only water.
		for (int y = 0; y < ySize; y++)
		{
			for (int x = 0; x < xSize; x++)
			{

                int mapPoint = tileSet[x, y];
				string biome = newChunk.GetComponent<ChunkIdentifier>().biomeName;
				GameObject tile = null;
				GameObject resource = null;

				if (biome == "Oasis")
				{
					tile = Instantiate(waterTile, new Vector3(x + xPos, -0.3f, y + yPos), Quaternion.identity, newChunk.transform);
				}
				else if (biome == "Desert")
				{
					switch (mapPoint)
					{
						case 3:
						case 4:
						case 5:
							resource = Instantiate(clayTile, new Vector3(x + xPos, 0.45f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
							
					}

					tile = Instantiate(sandTile, new Vector3(x + xPos, 0f, y + yPos), Quaternion.identity, newChunk.transform);
				}
				else if (biome == "Forest")
				{
					switch (mapPoint)
					{
						case 0:
						case 1:
						case 2:
							resource = Instantiate(woodTile, new Vector3(x + xPos, 1f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
						case 3:
							resource = Instantiate(stoneTile, new Vector3(x + xPos, 0.45f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
							
					}
					tile = Instantiate(forestTile, new Vector3(x + xPos, 0f, y + yPos), Quaternion.identity, newChunk.transform);
				}
				else if (biome == "Tundra")
				{
					switch (mapPoint)
					{
						case 0:
							resource = Instantiate(woodTile, new Vector3(x + xPos, 1f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
						case 1:
						case 2:
							resource = Instantiate(stoneTile, new Vector3(x + xPos, 0.45f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
							
					}
					tile = Instantiate(snowTile, new Vector3(x + xPos, 0f, y + yPos), Quaternion.identity, newChunk.transform);
				}
				else if (biome == "Rarething")
				{
					switch (mapPoint)
					{
						case 0:
						case 1:
						case 2:
							resource = Instantiate(oreTile, new Vector3(x + xPos, 0.45f, y + yPos), Quaternion.identity, newChunk.transform);
							break;
							
					}
					tile = Instantiate(rareTile, new Vector3(x + xPos, 0f, y + yPos), Quaternion.identity, newChunk.transform);
				}
                // Tiles take the chunk's name rather than their own coordinates, so RemoveAll by
                // chunk name drops every tile of that chunk.
                tile.name = "Chunk" + _x + "," + _y;
				if (resource != null)
				{
					// The ID is the cell's world coordinate; cell (2, 3) in chunk (1, 0) with size
					// 10 gives "12,3".
					resource.GetComponent<ResourcePatch>().ID = (x + xPos) + "," + (y + yPos);
                    resource.GetComponent<ResourcePatch>().CheckID();
				}
                builder.tiles.Add(tile);
			}

		}

		return newChunk;
	}


	public void DestroyChunk(int x, int y){
		
	}

	/// <summary>
	/// Only clears the flag; Update performs the teardown.
	/// </summary>
	public void DestroyMap(){
		genMap = false;
	}

	/// <summary>
	/// Marking the map as not ours keeps GenerateMap from overwriting the received seed with our
	/// own id.
	/// </summary>
	[PunRPC]
	public void SendMap(int _seed){
		seed = _seed;
		print(seed);
		myMap = false;
        GenerateMap();
	}

	public delegate GameObject BiomeSpawningOptionDelegate(int point);

	/// <summary>
	/// Each client that gets this callback sends its current seed to every other client in the
	/// room.
	/// </summary>
	public void OnPhotonPlayerConnected(PhotonPlayer other){
		PhotonView.Get(gameObject).RPC("SendMap", PhotonTargets.Others, seed);
	}
}
