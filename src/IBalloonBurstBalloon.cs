using System.Collections;
using System.Collections.Generic;

// The BalloonBurst level's balloon, as the level drives it; each step is a coroutine that ends when its animation does.
public interface IBalloonBurstBalloon
{
    // balloonSprites: balloon type (0 strong, 1 medium, 2 weak) => its colour; balloonChances: each type's pop chance.
    void Initalise(Dictionary<int, int> balloonSprites, int[] balloonChances);

    IEnumerator NewBalloon(int balloonType);

    IEnumerator Inflate();

    IEnumerator Pop();

    IEnumerator Bank();
}
