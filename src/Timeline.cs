/*
 * Copies the appear and cannon cooldown sequences into two private first-in, first-out queues on
 * construction.
 */
using System.Collections.Generic;

internal class Timeline
{
	public Timeline(IEnumerable<int> AppearCD, IEnumerable<float> CannonCD)
	{
		AppearCooldown = new Queue<int>(AppearCD);
		CannonCooldown = new Queue<float>(CannonCD);
	}

	private Queue<int> AppearCooldown { get; set; }
	private Queue<float> CannonCooldown { get; set; }
}
