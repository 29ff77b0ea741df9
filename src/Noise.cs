/*
 * Derives deterministic per-cell values and a per-chunk biome value from the map seed, so any
 * client with the same seed and chunk coordinates gets the same results.
 */
using UnityEngine;
using System;

public static class Noise {

	public static int[,] GenerateNoiseMap(int seed, int mapWidth, int mapHeight, int chunkX, int chunkY)
	{

		int[,] noiseMap = new int[mapWidth, mapHeight];
		
		for (int x = 0; x < mapWidth; x++)
		{
			for (int y = 0; y < mapHeight; y++)
			{
                System.Random rand = new System.Random(seed);
                int noise = rand.Next();
				// Each cell reseeds from the seed's first draw times the cell's global coordinate,
				// with the product wrapping on int overflow. Global coordinate 0 always yields
				// seed 0, whatever the map seed.
				rand = new System.Random(Mathf.Abs(noise* (x + chunkX * mapWidth)));
                noise = rand.Next();
                rand = new System.Random(Mathf.Abs(noise * (y + chunkY * mapHeight)));
				noise = rand.Next(0, 100);

				noiseMap[x, y] = noise;
			}
		}
		return noiseMap;
	}

	public static float GetChunkBiome(int seed, int chunkX, int chunkY, float scale)
	{
		if(scale <= 0f)
        {
			scale = 0.0001f;
        }

		//for setting up the offset for our noise, ensures every map has a different set of noise
		System.Random rand = new System.Random(seed);
		float randomX = rand.Next(-100000, 100000);
		float randomY = rand.Next(-100000, 100000);
		
		Vector2 noiseOffset = new Vector2(randomX, randomY);
		// Dividing by scale puts adjacent chunks 1/scale apart in noise space (0.1 for scale 10),
		// so neighbours tend to get similar biome values.
		float xNoise = (chunkX+noiseOffset.x) / scale;
		float yNoise = (chunkY+noiseOffset.y) / scale;
		return Mathf.PerlinNoise(xNoise, yNoise);
	}

}
