//The race against a player on another device: GameEngine moves the opponent by the network's updates
public class OnlineTwoPlayerMultiplayer : TwoPlayerEndlessLevel {
}
