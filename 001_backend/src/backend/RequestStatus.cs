/*
 * Three request states: Inactive, Active and Finished.
 */
namespace backend
{
	public enum RequestStatus
	{
		Inactive,
		Active,
		Finished
	}
}
