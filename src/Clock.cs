/*
 * Drives an analog clock from the local system time. Each frame it rotates two child transforms
 * about the z axis; the transforms are found lazily by name.
 */
using UnityEngine;
using System;

public class Clock : MonoBehaviour
{
	private Transform m_HourHand;
	private Transform m_MinuteHand;
	
	public Transform HourHand { get { m_HourHand = m_HourHand ?? GetComponent<Transform>().Find("Hours"); return m_HourHand; } }
	public Transform MinuteHand { get { m_MinuteHand = m_MinuteHand ?? GetComponent<Transform>().Find("Minutes"); return m_MinuteHand; } }
	
	private void Update()
	{
        DateTime now = DateTime.Now;
        // This is the hour position on a 0–12 dial, including the minute fraction. At 3:30 it
        // gives 3.5, so the hour angle is 90 − 105 = −15 and the minute angle is −180.
        float hourDegree = (now.Hour % 12) + (now.Minute / 60.0f);
        float minuteDegree = now.Minute % 60;
        float hourAngle = 90.0f - (hourDegree * 30.0f);
        float minuteAngle = (-1.0f * minuteDegree) * 6.0f;
        HourHand.eulerAngles = (hourAngle * Vector3.forward);
        MinuteHand.eulerAngles = minuteAngle * Vector3.forward;
	}
}
