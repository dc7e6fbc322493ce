/*
 * Scores continents and picks where to place armies for an AIPlayer subclass, reading the
 * inherited partiallyControlledContinents pairs of continent and owned fraction.
 * calculatePlacement chooses the continent with the highest fraction below 1 and collects the
 * owned territories there that border a territory with a different owner. getContinentScore
 * rewards the owned fraction and subtracts 0.1 for each entry returned by
 * getIntraContinentBridges.
 */
using UnityEngine;
using System.Collections.Generic;

public class AITurtle : AIPlayer {

    public override Dictionary<Territory, int> calculatePlacement() {

        // The search starts from the first pair, so the list must hold at least one entry; if no
        // fraction is above 0 and below 1, this first continent is kept.
        TerritoryManager.ContinentData currentContinent = partiallyControlledContinents[0].Key;
        float curScore = 0.0f;
        // find partially controlled continents
        foreach(KeyValuePair<TerritoryManager.ContinentData, float> next in partiallyControlledContinents) {
            // Fully owned continents (1.0) are skipped, and strict greater-than keeps the earlier
            // of two equal fractions.
            if(next.Value < 1.0 && next.Value > curScore) {
                currentContinent = next.Key;
                curScore = next.Value;
            }
        }
        List<Territory> territoryCandidates = new List<Territory>();

        // find place on bridges with untouched neighbors
        foreach(TerritoryManager.ContinentData continent in TerritoryManager.instance.continents) {
            if(continent == currentContinent) {
                foreach(TerritoryManager.TerritoryData territoryInfo in continent.territories) {
                    if(territoryInfo.territory.currentOwner == this) {
                        foreach(Territory neighborTerritory in TerritoryManager.instance.getNeighbors(territoryInfo.territory)) {
                            // One neighbor with a different owner is enough, and the break keeps a
                            // territory from being added once per such neighbor.
                            if(neighborTerritory.currentOwner != this) {
                                territoryCandidates.Add(territoryInfo.territory);
                                break;
                            }
                        }
                    }
                }
            }
        }
        



        return null;


    }

    public override List<PlayerAction> calculateAttack() {
        return null;

    }

    public override PlayerAction calculateReinforcement() {
        return null;

     
    }

    protected override float getContinentScore(TerritoryManager.ContinentData continent) {
        float score = 0.0f;
        float percContinent = 0.0f;
        int bridgesContinent = 0;

        // find the percentage the ai owns in the continent
        foreach(KeyValuePair<TerritoryManager.ContinentData, float> next in partiallyControlledContinents) {
            // A continent absent from the list keeps a fraction of 0.
            if(next.Key == continent) {
                percContinent = next.Value;
                break;
            }
        }

        // find the absolute number of bridges total we own
        bridgesContinent = getIntraContinentBridges(continent).Count;
        
        // the fewer the better in terms of bridges, the more the better in terms of percentage
        score = percContinent - (bridgesContinent * 0.1f);

        return score;


    }
}
