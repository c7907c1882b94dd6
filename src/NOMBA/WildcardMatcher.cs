/*
 * Matches names against masks where * stands for any run of characters and ? for any one, ignoring
 * case; MatchesAny stops at the first mask MatchesWildcard accepts.
 */
using System.Collections.Generic;

public static class WildcardMatcher
{
	public static bool MatchesAny(string fileName, IEnumerable<string> fileMasks)
	{
		foreach (string mask in fileMasks)
		{
			if (MatchesWildcard(fileName, mask))
			{
				return true;
			}
		}

		return false;
	}

	public static bool MatchesWildcard(string input, string pattern)
	{
		input = input.ToLower();
		pattern = pattern.ToLower();

		int inputIndex = 0;
		int patternedIndex = 0;
		// Out-of-range starting values: a mismatch before any star sets both indexes past their
		// ends, so the result is false.
		int backstar = input.Length + 1;
		int backtrack = pattern.Length + 1;

		while (inputIndex < input.Length)
		{
			if (patternedIndex < pattern.Length && pattern[patternedIndex] == '*')
			{
				++patternedIndex;
				if (patternedIndex >= pattern.Length)
				{
					return true;
				}

				backtrack = patternedIndex;
				backstar = inputIndex + 1;
			}
			else
			{
				bool foundMatch = patternedIndex < pattern.Length && (pattern[patternedIndex] == input[inputIndex] || pattern[patternedIndex] == '?');
				if (foundMatch)
				{
					++patternedIndex;
					++inputIndex;
				}
				else
				{
					patternedIndex = backtrack;
					// Retry just after the last star, with the star taking one more input
					// character; for "abc" against "a*c", 'b' fails against 'c', then 'c' matches.
					inputIndex = backstar++;
				}
			}
		}

		// Trailing stars may match nothing.
		while (patternedIndex < pattern.Length && pattern[patternedIndex] == '*')
		{
			++patternedIndex;
		}

		return patternedIndex == pattern.Length;
	}
}
