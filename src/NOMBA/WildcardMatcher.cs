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
		int patternIndex = 0;
		int retryInputIndex = input.Length + 1;
		int afterStarPatternIndex = pattern.Length + 1;

		while (inputIndex < input.Length)
		{
			if (patternIndex < pattern.Length && pattern[patternIndex] == '*')
			{
				++patternIndex;
				if (patternIndex >= pattern.Length)
				{
					return true;
				}

				afterStarPatternIndex = patternIndex;
				retryInputIndex = inputIndex + 1;
			}
			else
			{
				if (patternIndex < pattern.Length && (pattern[patternIndex] == input[inputIndex] || pattern[patternIndex] == '?'))
				{
					++patternIndex;
					++inputIndex;
				}
				else
				{
					patternIndex = afterStarPatternIndex;
					inputIndex = retryInputIndex++;
				}
			}
		}

		while (patternIndex < pattern.Length && pattern[patternIndex] == '*')
		{
			++patternIndex;
		}

		return patternIndex == pattern.Length;
	}
}
