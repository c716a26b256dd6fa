using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests : EngineTest
{
    private GameObject _player;
    private EntityController _entity;

    private void EnterRoom()
    {
        SceneManager.LoadScene("Room000");
        Step(30);
        _player = GameObject.FindGameObjectWithTag("Player");
        _entity = _player.GetComponent<EntityController>();
    }

    [Fact]
    public void ThePlayerWalksJumpsFallsAndLands()
    {
        EnterRoom();
        Assert.Equal(StateType.Idle, _entity.GetCurrentState());
        Hold("MoveHorizontal=1", 30);
        Assert.True(_player.transform.position.x > 1f, "x=" + _player.transform.position.x);
        Assert.Equal(StateType.Move, _entity.GetCurrentState());
        Hold("Jump", 20);
        Assert.True(_player.transform.position.y > 1f, "y=" + _player.transform.position.y);
        Step(120);
        Assert.Equal(0f, _player.transform.position.y, 2);
        Assert.Equal(StateType.Idle, _entity.GetCurrentState());
        Assert.Empty(Engine.Exceptions);
    }
}
