using UnityEngine;

//Maintain the FPS value to a 64 frame average
//Using a buffer cut the memory usage down
public class FPSCounter
{

	//The amount of values we use to average the FPS
	private const int C_FRAME_COUNT_BUFFER_SIZE = 64;

	//FPS count
	private int[] m_fpsBuffer = new int[C_FRAME_COUNT_BUFFER_SIZE];

	//Where in the buffer we were up to
	int m_bufferPos;

	//Add the latest FPS measured to the buffer
	public void FrameUpdate()
	{

		GameSystem gameSystem = GameSystem.Get ();
		if (!gameSystem.m_isDay && !gameSystem.GetPaused()) {
			DataCollection.UpdatePerfData (gameSystem.m_currentDay, Time.deltaTime);
		}

		float timeDif = Time.deltaTime;
		// A zero delta would divide by zero; 0.001 s gives 1000 FPS for that frame.
		if(timeDif == 0){
			timeDif = 0.001f;
		}
		int newFPSValue = Mathf.FloorToInt (1.0f / timeDif);

		//Store the new fps value in the buffer
		m_fpsBuffer [m_bufferPos] = newFPSValue;

		//Increment the buffer position
		m_bufferPos++;

		//Wraparound the buffer position if needed
		if (m_bufferPos >= C_FRAME_COUNT_BUFFER_SIZE) {
			m_bufferPos = 0;
		}
	}

	//Return the current FPS
	//We use an average across multiple values
	public int FPS()
	{
		//Take the average of the buffer
		int bufferTotal = 0;
		for (int i=0; i<C_FRAME_COUNT_BUFFER_SIZE; i++) {
			bufferTotal += m_fpsBuffer [i];
		}
		// Unfilled slots count as 0, so during the first 64 frames the average is too low, e.g. 32
		// frames at 60 gives 30.
		return bufferTotal / C_FRAME_COUNT_BUFFER_SIZE;
	}

}
