/*
 * Matches each row of a float cost matrix to a column, adding one row at a time. From that row it
 * grows a tree of columns by cheapest reduced weight (cost minus row and column potentials), pulls
 * in the owners of columns it reaches, stops at a free column and flips the path. The lock makes
 * calls run one at a time because the queue field is shared.
 */
using System;
using System.Collections.Generic;

namespace Common.Algo
{
	public class HungarianAlgorithm
	{
		private readonly Queue<int> queue = new Queue<int>();
		private readonly object mutex = new object();

		public int[] FindAssignments(float[,] costMatrix)
		{
			lock (mutex)
			{
				var matrixSize = costMatrix.GetLength(0);
				var sourcesCount = costMatrix.GetLength(1);
				var result = new int[matrixSize];
				var reducedRowWeights = new float[matrixSize];
				var reducedColumnWeights = new float[sourcesCount];

				var mySourceIndices = new int[matrixSize];
				Array.Fill(mySourceIndices, -1);
				var myAgentIndices = new int[sourcesCount];
				Array.Fill(myAgentIndices, -1);

				for (var i = 0; i < matrixSize; i++)
				{
					// Row potentials start at the row maximum, e.g. row [3, 5, 1] starts at 5,
					// giving reduced weights -2, 0 and -4.
					reducedRowWeights[i] = float.NegativeInfinity;
					for (var j = 0; j < sourcesCount; j++)
					{
						reducedRowWeights[i] = Math.Max(reducedRowWeights[i], costMatrix[i, j]);
					}
				}

				for (var i = 0; i < matrixSize; i++)
				{
					var previousSourceIndices = new int[sourcesCount];
					Array.Fill(previousSourceIndices, -1);
					var unusedAgentIndices = new int[sourcesCount];
					Array.Fill(unusedAgentIndices, -1);
					var inSet = new bool[sourcesCount];

					queue.Clear();
					queue.Enqueue(i);

					var unusedAgentIndex = -1;
					while (unusedAgentIndex == -1)
					{
						// From the dequeued row, take the cheapest column not yet in the tree and
						// record that row as the way the column was reached.
						var weightAll = queue.Dequeue();
						var min = float.PositiveInfinity;
						var indexSrc = -1;
						for (var j = 0; j < sourcesCount; j++)
						{
							if (!inSet[j])
							{
								var weight = costMatrix[weightAll, j] - reducedRowWeights[weightAll] - reducedColumnWeights[j];
								if (weight < min)
								{
									min = weight;
									indexSrc = j;
									previousSourceIndices[j] = weightAll;
									unusedAgentIndices[j] = weightAll;
								}
							}
						}

						// Update reduced costs
						if (min > 0.0f)
						{
							// A positive minimum shifts the potentials: tree columns gain it, and
							// the rows recorded for the other columns lose it.
							for (var j = 0; j < sourcesCount; j++)
							{
								if (inSet[j])
								{
									reducedColumnWeights[j] += min;
								}
								else if (previousSourceIndices[j] != -1)
								{
									reducedRowWeights[previousSourceIndices[j]] -= min;
								}
							}
						}

						if (indexSrc != -1)
						{
							inSet[indexSrc] = true;
							if (myAgentIndices[indexSrc] != -1)
							{
								queue.Enqueue(myAgentIndices[indexSrc]);
							}
							else
							{
								unusedAgentIndex = indexSrc;
							}
						}
					}

					// Walk back along the path: each row takes the column that reached it and
					// passes its old column on, ending at a row that had none.
					while (unusedAgentIndex != -1)
					{
						var temp = unusedAgentIndex;
						unusedAgentIndex = mySourceIndices[unusedAgentIndices[unusedAgentIndex]];
						mySourceIndices[unusedAgentIndices[temp]] = temp;
						myAgentIndices[temp] = unusedAgentIndices[temp];
					}
				}

				for (var i = 0; i < matrixSize; i++)
				{
					result[i] = mySourceIndices[i];
				}

				return result;
			}
		}
	}
}
