/*
 * Integer hash set that can be seeded from an array; repeated values collapse.
 */
using System.Collections.Generic;
public class IgIntSet : HashSet<int> {
	public IgIntSet() {
		
	}

	public IgIntSet(int[] arr) {
		if (arr == null || arr.Length == 0) {
			return;
		}

		for (var i = 0; i < arr.Length; i++) {
			Add(arr[i]);
		}
	}
}
