/*
 * Evaluates A + G·(B + C·x)^(D·x + E) + F·x at integer levels, using the variable set with the
 * highest Level not above the requested level, and precomputes the first cacheCount levels.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Curve {
	protected double[] cache;

	[System.Serializable]
	public struct VariableSet 
	{
		public int Level;
		public double A;
		public double B;
		public double C;
		public double D;
		public double E;
		public double F;
		public double G;
	}

	protected List<VariableSet> variables;

	public Curve(VariableSet vars, uint cacheCount = 250) {
		variables = new List<VariableSet>() { vars };

		cache = new double[cacheCount];
		for(uint i = 0; i < cacheCount; i++) {
			cache[i] = CalculatePoint((int)i);
		}
	}

	public Curve(List<VariableSet> vars, uint cacheCount = 250){
		variables = vars;

		cache = new double[cacheCount];
		for(uint i = 0; i < cacheCount; i++) {
			cache[i] = CalculatePoint((int)i);
		}
	}

	public double this[int index] {
		get {
			// Indices outside the cache, including negative ones, are computed on demand.
			if(index >= 0 && index < cache.Length) {
				return cache[index];
			}
		
			return CalculatePoint(index);
		}
	}

	public double CalculatePoint(int level) {
		VariableSet variables = GetVariablesForLevel(level);

		double x = level;

		return variables.A + variables.G * Math.Pow(variables.B + x * variables.C, x * variables.D + variables.E) + variables.F * x;
	}

	public VariableSet GetVariablesForLevel(int level) {
		VariableSet variables = new VariableSet();

		// With sets at levels 0 and 10, level 7 uses the level-0 set and level 12 the level-10
		// set; below every set, a default set gives 0.
		int bestLevelSoFar = int.MinValue;
		for(int i = 0; i < this.variables.Count; i++) {
			VariableSet vars = this.variables[i];
			if(level >= vars.Level) {
				if(vars.Level > bestLevelSoFar || bestLevelSoFar == int.MinValue) {
					bestLevelSoFar = vars.Level;
					variables = vars;
				}
			}
		}

		return variables;
	}
}
