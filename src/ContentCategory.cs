/// <summary>
/// Declares four categories, NONE through EPIC, with underlying values 0 to 3.
/// </summary>
public enum ContentCategory
{
	NONE,
	COMMON,
	RARE,
	EPIC
}
