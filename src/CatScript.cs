/*
 * Drives one soft-body cat from a single control input and keeps its quad mesh fitted to that
 * body. UpdateControls sets the rest distances of the SpringJoint2D on six children, either
 * squashing the body along a direction measured from its facing or restoring the unsquashed
 * distances. Update then places the four mesh vertices at offsets from four child bodies, aligned
 * with the facing. Facing in both methods is the z rotation of the child "GameObject1".
 */
using UnityEngine;

public class CatScript : MonoBehaviour
{
	private float sqrt2 = Mathf.Sqrt(2);
	private float squashRatio = 0.75f;

    // Use this for initialization
    void Start()
    {
    }
    
    /// <summary>
    /// Called each frame by the player object with the controller's angle and length. A zero or
    /// negative length restores the rest shape.
    /// </summary>
    public void UpdateControls(float _angle, float _length)
    {
		// The cat's facing comes from the rotation of child GameObject1, converted from degrees to
		// radians.
		float theta = Mathf.Deg2Rad * transform.Find("GameObject1").transform.rotation.eulerAngles.z;
		
		if(_length > 0)
		{
			float phi = _angle;
			
			// Adding half pi turns the pair into (cos, -sin) of phi plus theta, a unit vector (x,
			// y) along the squash direction.
			float x = Mathf.Sin(phi + theta + 0.5f * Mathf.PI);
			float y = Mathf.Cos(phi + theta + 0.5f * Mathf.PI);
			
			// Length 1 gives 0.75 and length 0.5 gives 0.875, so a longer input squashes the body
			// more across the direction.
			squashRatio = 1 - 0.25f * _length;
			
			// With squashRatio 1 each formula reduces to the rest value in the else branch. Here
			// sqrt(x*x + y*y) is 1, giving 3, and the diagonal formulas give sqrt(2), giving 3 *
			// sqrt2.
			transform.Find("GameObject7").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt(x * x + squashRatio * y * squashRatio * y);
			transform.Find("GameObject3").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt(x * x + squashRatio * y * squashRatio * y);
			
			transform.Find("GameObject1").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt(y * y + squashRatio * x * squashRatio * x);
			transform.Find("GameObject5").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt(y * y + squashRatio * x * squashRatio * x);
			
			transform.Find("GameObject0").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt((y - x) * (y - x) + squashRatio * (y + x) * squashRatio * (y + x));
			transform.Find("GameObject2").GetComponent<SpringJoint2D>().distance = 3.0f * Mathf.Sqrt((y + x) * (y + x) + squashRatio * (y - x) * squashRatio * (y - x));
		}
		else
		{
			transform.Find("GameObject3").GetComponent<SpringJoint2D>().distance = 3.0f;
			transform.Find("GameObject7").GetComponent<SpringJoint2D>().distance = 3.0f;
			
			transform.Find("GameObject1").GetComponent<SpringJoint2D>().distance = 3.0f;
			transform.Find("GameObject5").GetComponent<SpringJoint2D>().distance = 3.0f;
			
			transform.Find("GameObject0").GetComponent<SpringJoint2D>().distance = 3.0f * sqrt2;
			transform.Find("GameObject2").GetComponent<SpringJoint2D>().distance = 3.0f * sqrt2;
		}
    }

    // Update is called once per frame
    void Update()
    {
		// (x, y) is the facing and (-y, x) is its perpendicular. Each vertex is pushed out from
		// its child body along both of these.
		float theta = Mathf.Deg2Rad * transform.Find("GameObject1").transform.rotation.eulerAngles.z;
		
        float y = Mathf.Sin(theta);
        float x = Mathf.Cos(theta);

        Mesh mesh = GetComponent<MeshFilter>().mesh;

        // Writes indices 0 to 3, so the mesh needs at least four vertices.
        Vector3[] vertices = mesh.vertices;

        vertices[0] = transform.Find("GameObject5").transform.localPosition - 0.4f * new Vector3(x, y, 0) - 0.35f * new Vector3(-y, x, 0);
        vertices[1] = transform.Find("GameObject1").transform.localPosition + 0.4f * new Vector3(x, y, 0) + 0.5f * new Vector3(-y, x, 0);
        vertices[2] = transform.Find("GameObject6").transform.localPosition + 0.4f * new Vector3(x, y, 0) - 0.35f * new Vector3(-y, x, 0);
        vertices[3] = transform.Find("GameObject2").transform.localPosition - 0.4f * new Vector3(x, y, 0) + 0.5f * new Vector3(-y, x, 0);

        mesh.vertices = vertices;
        mesh.RecalculateBounds();

    }
}
