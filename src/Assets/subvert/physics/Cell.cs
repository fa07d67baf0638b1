/*
 * A Cell keeps a list of Sphere entities, starting empty.
 */
using System.Collections.Generic;

public class Cell
{
	public List<Sphere> entities = new List<Sphere>();
}
