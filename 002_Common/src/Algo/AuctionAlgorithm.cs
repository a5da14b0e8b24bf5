/*
 * Assigns rows (persons) of an integer matrix to columns (objects) by auction, each person
 * preferring the largest matrix entry minus that object's current price. Solve takes the
 * lowest-numbered unassigned person and lets it bid; a winning bid can evict the current owner,
 * who then bids next, and int.MaxValue marks a pair that may not be chosen.
 */
using System;

namespace Common.Algo
{
	public class AuctionAlgorithm
	{
		private readonly int[,] costMatrix;
		private readonly int n, m;
		private readonly int[] prices;
		private readonly int[] personToObjects;
		private readonly int[] objectToPersons;
		private readonly int epsilon;

		public AuctionAlgorithm(int[,] costMatrix, int epsilon = 1)
		{
			this.costMatrix = costMatrix;
			n = costMatrix.GetLength(0);
			m = costMatrix.GetLength(1);
			prices = new int[m];
			personToObjects = new int[n];
			objectToPersons = new int[m];
			this.epsilon = epsilon;
			Array.Fill(personToObjects, -1);
			Array.Fill(objectToPersons, -1);
		}

		public int[] Solve()
		{
			while (true)
			{
				var person = -1;
				for (var i = 0; i < n; i++)
				{
					if (personToObjects[i] == -1)
					{
						person = i;
						break;
					}
				}

				if (person == -1)
				{
					break;
				}

				RunAuctionForPerson(person);
			}

			return personToObjects;
		}

		private void RunAuctionForPerson(int person)
		{
			while (true)
			{
				var bestObject = -1;
				var bestValue = int.MinValue;
				var secondBestValue = int.MinValue;
				// Example: entries 10 and 7 at zero prices pick object 0 and, with epsilon 1,
				// raise its price by 10 - 7 + 1 = 4.
				for (var j = 0; j < m; j++)
				{
					if (costMatrix[person, j] != int.MaxValue)
					{
						var value = costMatrix[person, j] - prices[j];
						if (value > bestValue)
						{
							secondBestValue = bestValue;
							bestValue = value;
							bestObject = j;
						}
						else if (value > secondBestValue)
						{
							secondBestValue = value;
						}
					}
				}

				// With a single allowed object secondBestValue stays int.MinValue and the
				// increment falls back to epsilon.
				var bidIncrement = secondBestValue == int.MinValue ? epsilon : bestValue - secondBestValue + epsilon;
				// Prices rise by the bid increment; a price still at 0 ends the displacement
				// chain.
				prices[bestObject] = prices[bestObject] + bidIncrement;

				// The evicted owner is marked unassigned before it bids, which keeps
				// personToObjects and objectToPersons pointing at each other.
				var previousOwner = objectToPersons[bestObject];
				objectToPersons[bestObject] = person;
				personToObjects[person] = bestObject;
				if (previousOwner != -1)
				{
					personToObjects[previousOwner] = -1;
				}

				// Without an eviction the chain ends here; otherwise the evicted person bids next
				// within this same call.
				if (previousOwner == -1 || previousOwner == person || prices[bestObject] == 0)
				{
					break;
				}

				person = previousOwner;
			}
		}
	}
}
